// Stand-in for Octopus.CoreUtilities (a library of the product's maker, not served): the
// exception helpers that the parts call.
using System;
using System.Reflection;

namespace Octopus.CoreUtilities.Extensions;

public static class ExceptionExtensionMethods
{
    /// <summary>
    /// The exception inside the wrappers that only carry another one: a reflection invocation's
    /// wrapper, and an aggregate holding one exception. Any other exception is returned as it is.
    /// </summary>
    public static Exception UnpackFromContainers(this Exception exception)
    {
        while (true)
        {
            switch (exception)
            {
                case TargetInvocationException { InnerException: { } inner }:
                    exception = inner;
                    break;
                case AggregateException aggregate when aggregate.InnerExceptions.Count == 1:
                    exception = aggregate.InnerExceptions[0];
                    break;
                default:
                    return exception;
            }
        }
    }
}
