/*
 * Dependency spider for project exports: arguments are valid only when at least one project id is
 * given, and scanning passes the raw id strings to the root document source for projects.
 */
using System.Linq;
using Octopus.Core.Infrastructure.UnitsOfWork;
using Octopus.Core.Model.Projects;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.ImportExport.Export.Projects
{
    class ProjectDependencySpider : DependencySpider<Project, string, ProjectExportTaskArguments>
    {
        public ProjectDependencySpider(IUnitOfWorkExecutor unitOfWorkExecutor, IRootDocumentSource[] documentSources, ITaskLogFactory taskLogFactory) : base(unitOfWorkExecutor, documentSources, taskLogFactory)
        {
        }

        /// <summary>
        /// Null or empty ProjectIds are rejected.
        /// </summary>
        protected override bool ArgumentsValid(ProjectExportTaskArguments taskArguments) => taskArguments.ProjectIds != null && taskArguments.ProjectIds.Any();

        protected override void Scan(ExportContext context, IRootDocumentSource<Project, string> rootDocumentSource, ProjectExportTaskArguments taskArguments)
        {
            // The null-forgiving access relies on ProjectIds being non-null, which ArgumentsValid
            // checks.
            rootDocumentSource.ProcessDocumentsForExport(context, taskArguments.ProjectIds!.Select(i => i.Value).ToArray());
        }
    }
}
