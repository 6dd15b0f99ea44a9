/*
 * Calls an action on each item of a sequence, in order; an exception from the action stops the
 * loop at that item.
 */
using System;
using System.Collections.Generic;

namespace Octopus.Server.Extensibility.HostServices.Infrastructure
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
