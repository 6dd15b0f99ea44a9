/*
 * Immutable pair of package ID and version, the identity that the staged and stored package DTOs
 * also carry.
 */
using Octopus.Versioning;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class VersionedPackageDto
    {
        public VersionedPackageDto(string packageId, IVersion version)
        {
            PackageId = packageId;
            Version = version;
        }

        public string PackageId { get; }

        public IVersion Version { get; }
    }
}
