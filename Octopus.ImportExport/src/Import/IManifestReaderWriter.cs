/*
 * Loads and writes an export manifest in a staging path, and reads one directly from the zip of a
 * project import source in a space.
 */
using Octopus.Core.Model.Projects;
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.Import
{
    public interface IManifestReaderWriter
    {
        ExportManifest LoadManifest(string stagingPath);
        void WriteManifest(ExportManifest manifest, string stagingPath);
        ExportManifest ReadManifestFromZip(ProjectImportSource projectImportSource, SpaceId spaceId);
    }
}
