/*
 * Looks up a key and returns null both when it is absent and when its value is null, empty or
 * whitespace, e.g. " " gives null.
 */
using System.Collections.Generic;

namespace Octopus.Kubernetes
{
    public static class PropertyDictionaryExtensionMethods
    {
        public static string GetValueOrNull(this IDictionary<string, string> dictionary, string key)
        {
            if (dictionary.TryGetValue(key, out var value))
            {
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            return null;
        }
    }
}
