/*
 * Describes one acquired package: the versioned package that was requested, an optional stored
 * package, and variable data for each action package reference that uses it. All three values are
 * set once in the constructor and exposed through get-only properties.
 */
using System.Collections.Generic;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class AcquiredArtifactMapPackageDataDto
    {
        public AcquiredArtifactMapPackageDataDto(VersionedPackageDto versionedPackage,
            StoredPackageDto? storedPackage,
            List<AcquiredArtifactMapPackageVariableDataDto> acquiredArtifactMapPackageVariableData)
        {
            VersionedPackage = versionedPackage;
            StoredPackage = storedPackage;
            AcquiredArtifactMapPackageVariableData = acquiredArtifactMapPackageVariableData;
        }
        
        public VersionedPackageDto VersionedPackage { get; }
        /// <summary>
        /// This is nullable, so readers must handle a package that has a version but no stored
        /// location.
        /// </summary>
        public StoredPackageDto? StoredPackage { get; }
        public List<AcquiredArtifactMapPackageVariableDataDto> AcquiredArtifactMapPackageVariableData { get; }
    }
}
