using System;
using System.Linq;
using Octopus.Data.Model.Cloning;

namespace Octopus.Variables
{
    // The deep-clone and equality half of TenantTags, written by hand where a generator would
    // emit it for [GenerateIDeepCloneable] and [GenerateIEquatable].
    public partial class TenantTags : IDeepCloneable<TenantTags>, IEquatable<TenantTags>
    {
        public TenantTags DeepClone() => new TenantTags(Id, TagsList);

        public bool Equals(TenantTags? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Equals(Id, other.Id) && TagsList.SequenceEqual(other.TagsList);
        }

        public override bool Equals(object? obj) => Equals(obj as TenantTags);

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(Id);
            foreach (var tag in TagsList)
                hashCode.Add(tag);
            return hashCode.ToHashCode();
        }
    }
}
