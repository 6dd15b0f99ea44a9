/*
 * Immutable description of a stored package: ID, version, full path, hash, size and file
 * extension, all set once by the constructor.
 */
using Octopus.Versioning;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class StoredPackageDto
    {
        public StoredPackageDto(string packageId, IVersion version, string fullPath, string hash, long size, string fileExtension)
        {
            PackageId = packageId;
            Version = version;
            FullPath = fullPath;
            Hash = hash;
            Size = size;
            FileExtension = fileExtension;
        }

        public string PackageId { get; }

        public IVersion Version { get; }

        public string FullPath { get; }
        public string Hash { get; }
        /// <summary>
        /// Held as a long, so sizes beyond the int range fit; StagedPackageDto keeps its size as a
        /// string instead.
        /// </summary>
        public long Size { get; }

        public string FileExtension { get; }
    }
}
