/*
 * Covers the environments and excluded environments a deployment action is scoped to. Export sends
 * ids from both lists to the lifecycle-aware environment source. Import imports the combined
 * distinct ids once, then rebuilds each list separately from the one map, so an environment stays
 * in the list it came from.
 */
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    class EnvironmentActionDocumentSource : IActionDocumentSource
    {
        readonly LifecycleAwareEnvironmentDocumentSource environmentDocumentSource;

        public EnvironmentActionDocumentSource(LifecycleAwareEnvironmentDocumentSource environmentDocumentSource)
        {
            this.environmentDocumentSource = environmentDocumentSource;
        }

        public void ProcessForExport(ExportContext context, DeploymentAction actions, ImportExportBreadcrumb exportBreadcrumb)
        {
            // Excluded environments are exported as well as included ones, because both lists
            // refer to environments.
            var envIds = actions.Environments.Union(actions.ExcludedEnvironments).Select(x => x.Value.ToDeploymentEnvironmentId()).ToArray();
            environmentDocumentSource.ProcessDocumentsForExport(context, envIds, exportBreadcrumb);
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            // Ids are converted before Distinct, so an environment named in both lists is imported
            // once.
            var envIds = action.Environments.Concat(action.ExcludedEnvironments).Select(x => x.Value.ToDeploymentEnvironmentId()).Distinct().ToArray();

            var envIdMap = environmentDocumentSource.ImportDocuments(context, envIds, importBreadcrumb);

            // we need to create one for each action environment type
            var envIdMappedEnvironments = new ReferenceCollection<DeploymentEnvironmentId>(action.Environments.Select(c => envIdMap.GetMapping(c.Value).TargetId.ToDeploymentEnvironmentId()));
            // ReplaceAll refills the action's existing collection; each entry is looked up in the
            // map by its original value.
            action.Environments.ReplaceAll(envIdMappedEnvironments);

            var envIdMappedExcludedEnvironments = new ReferenceCollection<DeploymentEnvironmentId>(action.ExcludedEnvironments.Select(c => envIdMap.GetMapping(c.Value).TargetId.ToDeploymentEnvironmentId()));
            // Excluded environments are remapped the same way from the same map, keeping them
            // apart from the included ones.
            action.ExcludedEnvironments.ReplaceAll(envIdMappedExcludedEnvironments);
        }
    }
}
