using System;
using Octopus.Data.Model.Cloning;

namespace Octopus.Variables
{
    // The deep-clone and equality half of TenantTag, written by hand where a generator would
    // emit it for [GenerateIDeepCloneable] and [GenerateIEquatable].
    public partial class TenantTag : IDeepCloneable<TenantTag>, IEquatable<TenantTag>
    {
        public TenantTag DeepClone() => new TenantTag(Id, Name, CanonicalName);

        public bool Equals(TenantTag? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Id == other.Id && Name == other.Name && Equals(CanonicalName, other.CanonicalName);
        }

        public override bool Equals(object? obj) => Equals(obj as TenantTag);

        public override int GetHashCode() => HashCode.Combine(Id, Name, CanonicalName);
    }
}
