/*
 * Records a package and version seen during export as a document whose id joins the two with a
 * space, e.g. "MyPackage 1.0.0".
 */
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    class ExportPackageReference : IId
    {
        internal ExportPackageReference(string packageId, string version)
        {
            Id = $"{packageId} {version}";
            PackageId = packageId;
            Version = version;
        }

        public string Id { get; }
        public string PackageId { get; }
        public string Version { get; }
    }
}
