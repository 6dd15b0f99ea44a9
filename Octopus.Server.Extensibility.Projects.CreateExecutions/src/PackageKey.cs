/*
 * Key for a package selection made of a step name or package ID plus an optional package reference
 * name, with both parts compared without regard to case. The class doubles as its own
 * IEqualityComparer, and that comparer forwards to the overridden Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Base.Attributes;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    class PackageKey : IEqualityComparer<PackageKey>
    {
        public PackageKey() { }

        public PackageKey(string stepNameOrPackageId)
        {
            StepNameOrPackageId = stepNameOrPackageId;
        }

        public PackageKey(string stepNameOrPackageId, string? packageReferenceName)
        {
            StepNameOrPackageId = stepNameOrPackageId;
            PackageReferenceName = packageReferenceName;
        }

        [Optional]
        public string? StepNameOrPackageId { get; }

        [Optional]
        public string? PackageReferenceName { get; }

        public bool Equals(PackageKey? x, PackageKey? y)
        {
            return object.Equals(x, y);
        }

        public int GetHashCode(PackageKey obj)
        {
            return obj.GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            var other = obj as PackageKey;
            // Ordinal case-insensitive comparison of both parts; two nulls are equal, while null
            // and an empty string are not, even though both hash the same.
            return other != null
                   && string.Equals(StepNameOrPackageId, other.StepNameOrPackageId, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(PackageReferenceName, other.PackageReferenceName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 475932885;
                // Lower-casing keeps equal keys that differ only in case on the same hash, and
                // null parts hash as empty strings.
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(StepNameOrPackageId?.ToLower() ?? string.Empty);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PackageReferenceName?.ToLower() ?? string.Empty);
                return hashCode;
            }
        }
    }
}
