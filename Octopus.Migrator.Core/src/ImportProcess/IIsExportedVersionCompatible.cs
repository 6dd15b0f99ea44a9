using Octopus.Versioning.Semver;

namespace Octopus.Migrator.Core.ImportProcess
{
    /// <summary>
    /// Component for defining version compatibilities between two Octopus.Server versions.
    /// The logic implemented here defines the requirements for Octopus.Migrator and Octopus.Server for importing an octoposrc file into an instance. 
    /// </summary>
    public interface IIsExportedVersionCompatible
    {
        /// <summary>
        /// Used for determining if one version of Octopus.Server can be compatible with another version of Octopus.Server, and thus octoposrc files can be imported and exported between them.
        /// </summary>
        /// <param name="metadataVersion">The Octopus.Server version parsed from an octoposrc file.</param>
        /// <param name="instanceVersion">The Octopus.Server version of the running Octopus.Server instance</param>
        /// <returns>A flag that determines if the versions of Octopus.Server are compatible.</returns>
        bool IsCompatible(SemanticVersion metadataVersion, SemanticVersion instanceVersion);
    }
}
