/*
 * Immutable description of a package staged on a remote machine: its ID, version, full path there,
 * hash and size. Size is held as a string, unlike StoredPackageDto's long, so callers must parse
 * it before doing arithmetic.
 */
using Octopus.Versioning;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class StagedPackageDto
    {
        public StagedPackageDto(string packageId, IVersion version, string fullPathOnRemoteMachine, string hash, string size)
        {
            FullPathOnRemoteMachine = fullPathOnRemoteMachine;
            PackageId = packageId;
            Version = version;
            Hash = hash;
            Size = size;
        }

        public string PackageId { get; }

        public IVersion Version { get; }

        public string FullPathOnRemoteMachine { get; }
        public string Hash { get; }

        public string Size { get; }
    }
}
