/*
 * Exports and imports the deployments of a project's releases. On export, each default channel is
 * mapped to its lifecycle, deployments of the given releases are queried in batches and kept only
 * if their environment is still in a lifecycle phase, their tenant is still connected and their
 * server task has completed; the newly processed ones then go to the server task source. On
 * import, each deployment of the imported release is rebuilt against the target project and
 * release, with its environment, tenant and server task imported through the other document
 * sources. The deployment is inserted before its task is imported and updated afterwards with the
 * new task id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Tenants;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.TinyTypes;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.DocumentSources
{
    class DeploymentDocumentSource : DocumentSourceBase<Deployment, DeploymentId>
    {
        readonly EnvironmentDocumentSource environmentDocumentSource;
        readonly TenantDocumentSource tenantDocumentSource;
        readonly ServerTaskDocumentSource serverTaskDocumentSource;

        public DeploymentDocumentSource(EnvironmentDocumentSource environmentDocumentSource, TenantDocumentSource tenantDocumentSource, ServerTaskDocumentSource serverTaskDocumentSource)
        {
            this.environmentDocumentSource = environmentDocumentSource;
            this.tenantDocumentSource = tenantDocumentSource;
            this.serverTaskDocumentSource = serverTaskDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, ProjectId projectId, Release[] releases, string projectLifecycleId)
        {
            var releaseIds = releases.Select(r => r.Id).ToArray();
            var releaseMap = releases.ToDictionary(k => k.Id);
            var channels = releases.Select(r => r.ChannelId).ToArray();
            // Only channels of type Default are kept, so a deployment in any other channel finds
            // no entry in the channel-to-lifecycle map and is dropped with a log message.
            var channelList = context.LoadManyRequired<Channel>(channels.Select(c => c.Value)).Where(x => x.Type == ChannelType.Default).ToList();
            var lifecycles = channelList.Where(c => c.LifecycleId != null)
                .Select(c => c.LifecycleId.Value)
                .ToList();
            
            // The project lifecycle id is appended unconditionally, so it is always loaded and
            // available as the fallback used in the map below.
            lifecycles.Add(projectLifecycleId); //Load the project lifecycle for any default lifecycle channels
            
            var lifecyclesMap = context.LoadManyRequired<Lifecycle>(lifecycles.ToArray()).ToDictionary(k => k.Id);
            // A channel with no lifecycle of its own falls back to the project lifecycle: channel
            // A with none and channel B with L2 map to the project lifecycle and to L2. Keys go
            // through ToChannelId so they match Deployment.ChannelId.
            var channelToLifecycleMap = channelList.ToDictionary(k => k.Id.ToChannelId(), v => v.LifecycleId == null ? lifecyclesMap[projectLifecycleId] : lifecyclesMap[v.LifecycleId.Value]);

            context.WithinProjectChildLogContext<Release>(projectId, taskLog =>
            {
                // The processor gets a factory that pairs each deployment with its owning release
                // from releaseMap, plus a callback that logs each exported deployment by name.
                var exportResult = context.DocumentProcessor.Process(
                    () => GetDeploymentsToExport(context, projectId, releaseIds, channelToLifecycleMap, taskLog)
                        .Select(d => new OwnedExportDocument<Deployment, DeploymentId, Release, ReleaseId>(d, releaseMap[d.ReleaseId]))
                        .ToArray(),
                    d => taskLog.Verbose($"Exported '{d.Name}'"));

                // Only deployments newly processed in this pass are handed on, so their server
                // tasks are exported with them.
                serverTaskDocumentSource.ProcessDocumentsForExport(context, exportResult.NewlyProcessed.Select(x => x.Document).ToArray(), taskLog);
            });
        }

        IEnumerable<Deployment> GetDeploymentsToExport(ExportContext context, ProjectId projectId, ReleaseId[] releaseIds, Dictionary<ChannelId, Lifecycle> channelToLifecycleMap, ITaskLog taskLog)
        {
            // Release ids are queried in blocks of 2000 to keep each Contains-based query bounded.
            // Each block is materialised with ToArray before the in-memory filters run. The &&
            // chain short-circuits, so the lifecycle check runs first without loading anything,
            // and the tenant and task loads happen only for deployments that pass it.
            return releaseIds.BatchWithBlockSize(2000).SelectMany(releaseIdsBatch =>
                context.QueryExecutor.Query<Deployment>().Where(d => releaseIdsBatch.Contains(d.ReleaseId)).ToArray()
                    .Where(d => EnvironmentIsStillValidInLifecycle(d, channelToLifecycleMap, taskLog) && IsTenantStillConnectedToProject(context, d, projectId, taskLog) && DeploymentTaskHasCompleted(context, d, taskLog))
            );
        }

        bool DeploymentTaskHasCompleted(ExportContext context, Deployment deployment, ITaskLog taskLog)
        {
            var task = context.LoadRequired<ServerTask>(deployment.TaskId);
            // Any deployment whose task is not in a completed state is skipped, so running or
            // queued deployments are never exported.
            if (task.State.IsCompleted())
                return true;

            taskLog.Verbose($"Deployment '{deployment.Name}' was omitted because it hasn't finished running");
            return false;
        }

        bool EnvironmentIsStillValidInLifecycle(Deployment deployment, Dictionary<ChannelId, Lifecycle> channelToLifecycleMap, ITaskLog taskLog)
        {
            // A missing entry also covers deployments in channels filtered out as non-default.
            if (!channelToLifecycleMap.TryGetValue(deployment.ChannelId, out var lifecycle))
            {
                taskLog.Verbose($"Deployment '{deployment.Name}' was omitted because its channel '{deployment.ChannelId}' could not be found or is no longer valid");
                return false;
            }

            // The environment only needs to appear in the AllDeploymentTargets of at least one
            // phase of the channel's lifecycle.
            if (lifecycle.Phases.Any(p => p.AllDeploymentTargets.Contains(deployment.EnvironmentId)))
                return true;

            taskLog.Verbose($"Deployment '{deployment.Name}' was omitted because it was deployed to an environment that is no longer valid in the lifecycle");
            return false;
        }

        bool IsTenantStillConnectedToProject(ExportContext context, Deployment deployment, ProjectId projectId, ITaskLog taskLog)
        {
            // Untenanted deployments pass without loading any tenant.
            if (deployment.TenantId is null)
                return true;

            var tenant = context.LoadRequired<Tenant>(deployment.TenantId.Value);
            if (tenant.IsConnected(projectId))
                return true;

            taskLog.Verbose($"Deployment '{deployment.Name}' was omitted because the tenant is no longer connected to the project");
            return false;
        }

        public void ImportDocuments(
            ImportContext context,
            ImportDocument<Release, ReleaseId> importedRelease,
            Release targetRelease,
            ITaskLog taskLog,
            ImportExportBreadcrumb<Release> importBreadcrumb)
        {
            // Project and release are loaded from the target store once and shared by every
            // deployment imported below.
            var project = context.QueryExecutor.Load<Project>(targetRelease.ProjectId.Value);
            var release = context.QueryExecutor.Load<Release, ReleaseId>(targetRelease.Id);
            // Deployments are matched on the release's id in the source data (OriginalId), not the
            // target id, and each one is imported inside its own child breadcrumb.
            context.DocumentProcessor.Process(
                () => context.DocumentProvider.GetAll<Deployment, DeploymentId>().Where(d => d.Document.ReleaseId == importedRelease.OriginalId).ToArray(),
                deploymentDocument =>  importBreadcrumb.WithinChildBreadcrumb(
                    deploymentDocument.Document,
                    breadcrumb =>  ImportDeployment(context, taskLog, deploymentDocument, breadcrumb, project, release),
                    taskLog));
        }

        ImportedDocumentMapping<Deployment, DeploymentId> ImportDeployment(ImportContext context, ITaskLog taskLog, ImportDocument<Deployment, DeploymentId> deploymentDocument,
            ImportExportBreadcrumb<Deployment> breadcrumb, Project project, Release release)
        {
            // The environment goes through the environment source first, and the mapping
            // translates the source environment id into the id used in the target.
            var environmentId = environmentDocumentSource.ImportDocuments(context, new[] {deploymentDocument.Document.EnvironmentId}, breadcrumb)
                .GetMapping(deploymentDocument.Document.EnvironmentId.Value).TargetId;

            // The environment is loaded through the read-executor interface, which supplies the
            // LoadRequired used here.
            var environment = ((IReadQueryExecutor)context.QueryExecutor).LoadRequired<StaticDeploymentEnvironment>(environmentId);

            Tenant tenant = null;
            // The tenant is optional and stays null for untenanted deployments.
            if (deploymentDocument.Document.TenantId is not null)
            {
                var tenantId = tenantDocumentSource.ImportDocuments(context, new[] {deploymentDocument.Document.TenantId}, breadcrumb).GetMapping(deploymentDocument.Document.TenantId.Value).TargetId;

                tenant = context.QueryExecutor.LoadRequired<Tenant>(tenantId);
            }

            // A fresh id is allocated. Only the name is copied from the source document, and
            // DeployedBy is always set to "Project Import".
            var deployment = new Deployment(context.IdAllocator.AllocateId<Deployment, DeploymentId>(), project, release, environment, tenant)
            {
                Name = deploymentDocument.Document.Name,
                DeployedBy = "Project Import",
            };

            // The deployment is stored before its task is imported, so the task import receives an
            // existing deployment id.
            Insert(deployment, context.QueryExecutor);

            deployment.TaskId = serverTaskDocumentSource.ImportDocuments(context, deploymentDocument.Document.TaskId, deployment.Id, taskLog, breadcrumb).TargetId;

            // This second write persists the TaskId assigned after the insert.
            Update(deployment, context.QueryExecutor);

            // The mapping links the source deployment id to the newly created deployment.
            return new ImportedDocumentMapping<Deployment, DeploymentId>(deploymentDocument.OriginalId, deployment);
        }
    }
}
