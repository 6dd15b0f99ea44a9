/*
 * IdentityKey is a value-equality key made of a space id and a string key, with case-insensitive
 * key matching. Equality and hashing both use the upper-cased key, so keys differing only in case
 * land in the same hash bucket and compare equal.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.TinyTypes;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class IdentityKey : IEquatable<IdentityKey>
    {
        public IdentityKey(SpaceId spaceId, string key)
        {
            SpaceId = spaceId;
            // A null key stays null. Two keys that are both null compare equal when their spaces
            // match.
            Key = key?.ToUpperInvariant();
        }

        public SpaceId SpaceId { get; }
        public string Key { get; }

        public bool Equals(IdentityKey other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return EqualityComparer<SpaceId>.Default.Equals(SpaceId, other.SpaceId) && string.Equals(Key, other.Key);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match is required, so a subclass instance never equals a base
            // IdentityKey.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((IdentityKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 and XOR-ing spreads both parts across the hash. Unchecked
                // lets the product wrap on overflow, and a null part contributes 0.
                return ((SpaceId != null ? SpaceId.GetHashCode() : 0) * 397) ^ (Key != null ? Key.GetHashCode() : 0);
            }
        }
    }
}
