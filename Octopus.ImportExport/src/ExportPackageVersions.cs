/*
 * Holds the current export package format version, 2.0.0.
 */
using Octopus.Versioning.Semver;

namespace Octopus.ImportExport
{
    class ExportPackageVersions
    {
        public static SemanticVersion CurrentVersion = new SemanticVersion(2,0,0);
    }
}
