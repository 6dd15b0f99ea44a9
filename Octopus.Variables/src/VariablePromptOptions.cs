/*
 * Describes how a variable is prompted for: label, description, required flag and free-form
 * display settings. There are two comparisons. `Equals` checks the dictionaries with
 * `DictionariesEqual`. `IsEquivalent` is static, accepts nulls, and checks the dictionaries by
 * count plus a lookup of each key. `DeepClone` copies the settings into a new dictionary, so edits
 * to the clone do not reach the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Data.Model.Cloning;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model.Equatable;

namespace Octopus.Variables
{
    [GenerateIEquatable]
    public class VariablePromptOptions : IEquatable<VariablePromptOptions>, IDeepCloneable<VariablePromptOptions>
    {
        public VariablePromptOptions()
        {
            // Starts with an empty dictionary rather than null, because the copy constructor and
            // `IsEquivalent` read it directly.
            DisplaySettings = new Dictionary<string, string>();
        }

        protected VariablePromptOptions(VariablePromptOptions source)
        {
            Label = source.Label;
            Description = source.Description;
            Required = source.Required;
            // The clone's dictionary is a plain `Dictionary` with the default comparer, whatever
            // comparer the source dictionary used.
            DisplaySettings = source.DisplaySettings.ToDictionary(x => x.Key, x => x.Value);
        }

        public virtual VariablePromptOptions DeepClone() =>
            new VariablePromptOptions(this);

        public string? Label { get; set; }
        public string? Description { get; set; }
        public bool Required { get; set; }

        public IDictionary<string, string> DisplaySettings { get; set; }

        /// <summary>
        /// Both null, or the same instance, gives `true`; exactly one null gives `false`. Example:
        /// `{a:1}` against `{a:1}` is `true`; `{a:1}` against `{b:1}` passes the count check but
        /// fails at the key lookup.
        /// </summary>
        public static bool IsEquivalent(VariablePromptOptions? promptOptions, VariablePromptOptions? other)
        {
            if (promptOptions == other)
                return true;

            if (other == null || promptOptions == null)
                return false;

            if (!string.Equals(promptOptions.Label, other.Label))
                return false;

            if (!string.Equals(promptOptions.Description, other.Description))
                return false;

            if (promptOptions.Required != other.Required)
                return false;

            if (promptOptions.DisplaySettings.Count != other.DisplaySettings.Count)
                return false;

            foreach (var ky in promptOptions.DisplaySettings)
            {
                string value;
                // The key lookup uses the other dictionary's comparer.
                if (!other.DisplaySettings.TryGetValue(ky.Key, out value))
                    return false;
                if (!string.Equals(ky.Value, value))
                    return false;
            }

            return true;
        }

        public virtual bool Equals(VariablePromptOptions? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (Label != other.Label)
                return false;
            if (Description != other.Description)
                return false;
            if (Required != other.Required)
                return false;
            if (!DisplaySettings.DictionariesEqual(other.DisplaySettings))
                return false;
            return true;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as VariablePromptOptions);
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            if (Label != null)
            {
                hashCode.Add(Label);
            }

            if (Description != null)
            {
                hashCode.Add(Description);
            }

            // `Required` is always part of the hash; the string fields are added only when
            // non-null.
            hashCode.Add(Required);
            if (DisplaySettings != null)
            {
                foreach (var item in DisplaySettings)
                {
                    // Entries are hashed in the dictionary's enumeration order.
                    hashCode.Add(item.Key);
                    if (item.Value != null)
                    {
                        hashCode.Add(item.Value);
                    }
                }
            }

            return hashCode.ToHashCode();
        }
    }
}
