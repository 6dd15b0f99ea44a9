/*
 * Groups the results of an acquisition task into three lists: acquired-artifact map data, package
 * registrations and package artifact sets. Each list is stored by reference, exactly as passed in.
 */
using System.Collections.Generic;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class AcquisitionTaskDataDto
    {
        public AcquisitionTaskDataDto(List<AcquiredArtifactMapPackageDataDto> acquiredArtifactMapPackageData,
            List<PackageRegistrationDataDto> packageRegistrationData,
            List<PackageArtifactSetDataDto>? packageArtifactSetData)
        {
            AcquiredArtifactMapPackageData = acquiredArtifactMapPackageData;
            PackageRegistrationData = packageRegistrationData;
            PackageArtifactSetData = packageArtifactSetData;
        }

        public List<AcquiredArtifactMapPackageDataDto> AcquiredArtifactMapPackageData { get; }
        public List<PackageRegistrationDataDto> PackageRegistrationData { get; }
        /// <summary>
        /// This is the one nullable list of the three. Null is distinct from an empty list, so
        /// consumers must check for null before enumerating.
        /// </summary>
        public List<PackageArtifactSetDataDto>? PackageArtifactSetData { get; }
    }
}
