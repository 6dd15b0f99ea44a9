/*
 * Picks an export set extractor for a project import source within a space.
 */
using Octopus.Core.Model.Projects;
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.Import
{
    public interface IExportExtractorFactory
    {
        IExportSetExtractor GetExtractor(ProjectImportSource projectImportSource, SpaceId spaceId);
    }
}
