/*
 * Project export arguments: the inherited password plus the ids of the projects to export.
 */
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.ImportExport.Export.Projects
{
    public class ProjectExportTaskArguments : ExportTaskArguments<Project>
    {
        public ProjectId[]? ProjectIds { get; set; }
    }
}
