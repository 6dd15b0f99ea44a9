using Octopus.Versioning.Semver;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class IsExportedVersionCompatible : IIsExportedVersionCompatible
    {
        /// <summary>
        /// Compatibility requires the Migrator version to *match* the server version,
        /// *except* for the build number, which is ignored.
        /// Pictorially:
        ///  Migrator 9.9.9.# imports 9.9.9.#
        ///  Migrator 9.9.1.# imports 9.9.1.#
        ///  Migrator 9.1.9.# imports 9.1.9.#
        ///  Migrator 1.9.9.# imports 1.9.9.#
        /// </summary>
        public bool IsCompatible(SemanticVersion metadataVersion, SemanticVersion instanceVersion)
        {
            return metadataVersion.Major == instanceVersion.Major &&
                   metadataVersion.Minor == instanceVersion.Minor &&
                   metadataVersion.Patch == instanceVersion.Patch;
        }
    }
}
