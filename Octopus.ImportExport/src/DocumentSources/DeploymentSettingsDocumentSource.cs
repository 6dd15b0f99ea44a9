/*
 * Exports a project's deployment settings document and, on import, writes it into a target
 * project. Export queries the settings row for the project and hands it to the document processor
 * as a document owned by that project. Import takes the settings the export holds for the source
 * project and moves them into the current space and the target project. It then inserts them under
 * an id derived from the target project, or overwrites the row that already has that id.
 */
using System.Linq;
using Autofac;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence.Git;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using DeploymentSettings = Octopus.Core.Model.Projects.DeploymentSettings;

namespace Octopus.ImportExport.DocumentSources
{
    internal class DeploymentSettingsDocumentSource : DocumentSourceBase<DeploymentSettings, DeploymentSettingsIdentifier>
    {
        public void ProcessDocumentsForExport(ExportContext context, Project project, ITaskLog taskLog)
        {
            // Since a deployment settings resource is created on every project creation, there is always exactly one. No need to check project ExportAll
            context.DocumentProcessor.Process<DeploymentSettings, DeploymentSettingsIdentifier>(() => context.QueryExecutor.Query<DeploymentSettings>().Where(c => c.ProjectId == project.Id.ToProjectId()).Select(c => new OwnedExportDocument<DeploymentSettings, DeploymentSettingsIdentifier, Project, string>(c, project)).ToArray(), deploymentSettings => taskLog.Info("Exported deployment settings"));
        }

        public void ImportDocuments(ImportContext context, ProjectId importedProjectId, ProjectId targetProjectId)
        {
            // Only the first match is used; if the export holds no settings for this project, the
            // method returns without writing anything.
            var deploymentSettings = context.DocumentProvider.GetAll<DeploymentSettings, DeploymentSettingsIdentifier>().FirstOrDefault(x => x.Document.ProjectId == importedProjectId);

            if (deploymentSettings == null)
            {
                return;
            }

            var document = deploymentSettings.Document;
            // The exported document still carries the source space and project, so both must be
            // rebound before it is stored.
            document.ChangeSpaceId(context.SpaceId);
            document.ProjectId = targetProjectId;

            // The lookup uses the same derived id that an insert would assign, so importing into
            // the same project twice lands on one row instead of adding a second.
            var existingDeploymentSettings = context.QueryExecutor.Query<DeploymentSettings>()
                .FirstOrDefault(v => v.Id == DeploymentSettingsDatabaseId.DeriveFromProjectId(targetProjectId));

            if (existingDeploymentSettings == null)
            {
                document.WithId((DeploymentSettingsIdentifier)DeploymentSettingsDatabaseId.DeriveFromProjectId(targetProjectId));
                context.QueryExecutor.Insert(document);
            }
            else
            {
                // Taking the existing row's id makes the update replace that row rather than
                // create a new record.
                document.WithId(existingDeploymentSettings.Id);
                context.QueryExecutor.Update(document);
            }

            context.WithinProjectLogContext(importedProjectId, "Imported deployment settings");
        }
    }
}
