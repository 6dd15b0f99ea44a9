/*
 * Holds named property values under case-insensitive keys and evaluates them as Octostache
 * variables. The dictionary is built by copying one dictionary or by merging several. Each
 * evaluation call first copies every entry's Value into a new VariableDictionary, so results
 * reflect the contents at the moment of the call. Deep cloning copies each PropertyValue, and
 * equality and hashing work from the key-value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Newtonsoft.Json;
using Octostache;

namespace Octopus.Variables
{
    [JsonDictionary]
    public class PropertiesDictionary : Dictionary<string, PropertyValue>, IDeepCloneable<PropertiesDictionary>, IEquatable<PropertiesDictionary>
    {
        public PropertiesDictionary(IDictionary<string, PropertyValue> values) : base(values, StringComparer.OrdinalIgnoreCase)
        {
        }

        [JsonConstructor]
        public PropertiesDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public PropertiesDictionary(params IDictionary<string, PropertyValue>[] propertiesDictionaries) :
            base(StringComparer.OrdinalIgnoreCase)
        {
            // Merge keeps the value from the earliest dictionary when the same key appears more
            // than once. Keys that differ only by case are then collapsed here: TryAdd keeps
            // whichever arrives first and skips the rest instead of throwing.
            foreach (var (key, value) in Merge(propertiesDictionaries))
            {
                TryAdd(key, value);
            }
        }

        private static IDictionary<TKey, TValue> Merge<TKey, TValue>(
            IDictionary<TKey, TValue>[] dictionaries)
        {
            return dictionaries
                .SelectMany(dict => dict)
                .ToLookup(pair => pair.Key, pair => pair.Value)
                .ToDictionary(group => group.Key, group => group.First());
        }

        public string GetAndEvaluate(string key)
        {
            return BuildVariableDictionary().Get(key);
        }

        public string Evaluate(string expression)
        {
            return BuildVariableDictionary().Evaluate(expression);
        }

        /// <summary>
        /// A fresh dictionary is built each time, so expressions can refer to other properties by
        /// key and always see current values.
        /// </summary>
        VariableDictionary BuildVariableDictionary()
        {
            var variableDictionary = new VariableDictionary();
            foreach (var (key, variable) in this)
            {
                variableDictionary.Set(key, variable.Value);
            }
            return variableDictionary;
        }

        public PropertiesDictionary DeepClone()
        {
            var clone = new PropertiesDictionary();
            // Copies each value rather than sharing it, and uses the parameterless constructor so
            // the clone also ignores key case.
            foreach (var (key, value) in this)
            {
                clone[key] = value.DeepClone();
            }
            return clone;
        }

        public bool Equals(PropertiesDictionary other)
        {
            return this.ReadOnlyDictionariesEqual(other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PropertiesDictionary);
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            foreach(var (key, value) in this)
            {
                hashCode.Add(key);
                hashCode.Add(value);
            }
            
            return hashCode.ToHashCode();
        }
    }
}
