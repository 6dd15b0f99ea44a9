using System;
using Newtonsoft.Json;
using Octopus.Data.Model.Cloning;

namespace Octopus.Variables
{
    /// <summary>
    /// The value of one step or action property, with whether it is sensitive. An empty string
    /// still counts as a value; only null does not.
    /// </summary>
    public class PropertyValue : IDeepCloneable<PropertyValue>, IEquatable<PropertyValue>
    {
        [JsonConstructor]
        public PropertyValue(string? value, bool isSensitive = false)
        {
            Value = value;
            IsSensitive = isSensitive;
        }

        public string? Value { get; }
        public bool IsSensitive { get; }

        [JsonIgnore]
        public bool HasValue => Value != null;

        public PropertyValue DeepClone() => new PropertyValue(Value, IsSensitive);

        public bool Equals(PropertyValue? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Value == other.Value && IsSensitive == other.IsSensitive;
        }

        public override bool Equals(object? obj) => Equals(obj as PropertyValue);

        public override int GetHashCode() => HashCode.Combine(Value, IsSensitive);
    }
}
