// Stand-in for Octopus.CoreUtilities (a library of the product's maker, not served): the helpers
// on any value that the parts call.
using System;

namespace Octopus.CoreUtilities.Extensions;

public static class ObjectExtensionMethods
{
    /// <summary>The result of the function applied to the value.</summary>
    public static TResult Map<TSource, TResult>(this TSource source, Func<TSource, TResult> map) => map(source);

    /// <summary>Runs the action on the value, then returns the value.</summary>
    public static T Tee<T>(this T source, Action<T> action)
    {
        action(source);
        return source;
    }
}
