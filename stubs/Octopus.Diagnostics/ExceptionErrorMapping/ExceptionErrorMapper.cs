// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served): maps an
// exception to the error shown to a user, through rules registered in order.
using System;
using System.Collections.Generic;

namespace Octopus.Diagnostics.ExceptionErrorMapping;

public class ExceptionErrorMapper
{
    readonly List<Func<Exception, ErrorInfo?>> rules = new();

    public void Register<TException>(Func<TException, bool> when, Func<TException, ErrorInfo> map) where TException : Exception
        => rules.Add(e => e is TException t && when(t) ? map(t) : null);

    public void Register<TException>(Func<TException, ErrorInfo> map) where TException : Exception
        => Register(_ => true, map);

    /// <summary>
    /// The first registered rule that matches wins; null when none does.
    /// </summary>
    public ErrorInfo? Map(Exception exception)
    {
        foreach (var rule in rules)
        {
            var info = rule(exception);
            if (info != null) return info;
        }

        return null;
    }
}
