/*
 * Holds a key, a value and two option strings. The extension turns a sequence of them into a
 * key-to-value dictionary and drops the options; a duplicate or null key makes ToDictionary throw.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Kubernetes.Resources
{
    class KeyValueOption
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Option { get; set; }
        
        public string Option2 { get; set; }
    }

    static class KeyValueOptionExtensionMethods
    {
        internal static Dictionary<string, string> ToStringDictionary(this IEnumerable<KeyValueOption> options)
        {
            return options.ToDictionary(k => k.Key, v => v.Value);
        }
    }
}
