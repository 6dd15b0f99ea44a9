/*
 * Copies the server tasks behind deployments from one space to another. On export, the tasks named
 * by each deployment's TaskId are loaded, their concurrency tag is cleared, and they are handed to
 * the document processor. On import, a single exported task is rebuilt as a new task in the target
 * space with a freshly allocated id. Its project, environment and optional tenant are imported
 * through the other document sources and replaced with their target ids, and its arguments point
 * at the already created target deployment. The concurrency tag is then rebuilt from those
 * remapped ids before the task is inserted.
 */
using System;
using System.Collections.Generic;
using Octopus.Core.Model.ServerTasks;
using Octopus.Diagnostics;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts.Features;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared;
using Newtonsoft.Json.Linq;

namespace Octopus.ImportExport.DocumentSources
{
    class ServerTaskDocumentSource : DocumentSourceBase<ServerTask, string>
    {
        /// <summary>
        /// Wrapped in Lazy and read only through Value inside ImportServerTask, so the project
        /// source is resolved on first import rather than when this source is constructed.
        /// </summary>
        readonly Lazy<ProjectDocumentSource> projectDocumentSource;
        readonly TenantDocumentSource tenantDocumentSource;
        readonly LifecycleAwareEnvironmentDocumentSource environmentDocumentSource;

        public ServerTaskDocumentSource(Lazy<ProjectDocumentSource> projectDocumentSource, TenantDocumentSource tenantDocumentSource, LifecycleAwareEnvironmentDocumentSource environmentDocumentSource)
        {
            this.projectDocumentSource = projectDocumentSource;
            this.tenantDocumentSource = tenantDocumentSource;
            this.environmentDocumentSource = environmentDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, Deployment[] deployments, ITaskLog taskLog)
        {
            // Export is driven by deployments, so only tasks that some exported deployment refers
            // to are written out.
            var taskIds = deployments.Select(d => d.TaskId).ToArray();

            context.DocumentProcessor.Process(() => context.LoadManyRequired<ServerTask>(taskIds).Select(t =>
            {
                // The tag is cleared on the loaded task before export. Import never reads it back
                // and builds a new one from the remapped project and environment ids.
                t.ConcurrencyTag = null;
                return new ExportDocument<ServerTask>(t);
            }).ToArray(), task => taskLog.Verbose($"Exported task '{task.Name}'"));
        }

        public ImportedDocumentMapping<ServerTask, string> ImportDocuments(ImportContext context, string originalServerTaskId, DeploymentId targetDeploymentId, ITaskLog taskLog, ImportExportBreadcrumb<Deployment> importBreadcrumb)
        {
            // The processor runs on a one-element array, and GetMapping then picks that element's
            // mapping, so the caller gets a single original-to-target mapping. UsesParentBlock
            // makes logging reuse the parent's block instead of opening a new one.
            return context.DocumentProcessor.Process<ServerTask, string>(
                    new[] { originalServerTaskId },
                    taskDocument => importBreadcrumb.WithinChildBreadcrumb(
                        taskDocument.Document,
                        breadcrumb => ImportServerTask(context, targetDeploymentId, taskLog, taskDocument, breadcrumb),
                        taskLog,
                        LoggingBlockOwnership.UsesParentBlock))
                .GetMapping(originalServerTaskId);
        }

        ImportedDocumentMapping<ServerTask, string> ImportServerTask(ImportContext context, DeploymentId targetDeploymentId, ITaskLog taskLog, ImportDocument<ServerTask, string> taskDocument, ImportExportBreadcrumb breadcrumb)
        {
            // A new id is always allocated, so the imported task never keeps the exported task's
            // id.
            var serverTaskId = context.IdAllocator.AllocateId<ServerTask, string>().ToServerTaskId();

            // Only the name, description and queue time come through the constructor. The weight
            // is fixed at TaskWeights.Normal instead of being read from the exported document.
            var serverTask = new ServerTask(context.SpaceId,
                serverTaskId,
                taskDocument.Document.Name,
                taskDocument.Document.Description,
                taskDocument.Document.QueueTime,
                TaskWeights.Normal) 
                {
                    ProjectId = projectDocumentSource.Value.ImportDocument(context, taskDocument.Document.ProjectId).TargetId.ToProjectId(),
                    EnvironmentId = environmentDocumentSource.ImportDocuments(context, [taskDocument.Document.EnvironmentId], breadcrumb)
                        .GetMapping(taskDocument.Document.EnvironmentId.Value)
                        .TargetId.ToDeploymentEnvironmentId(),
                    Arguments = JObject.FromObject(new Dictionary<string, object>
                    {
                        ["DeploymentId"] = targetDeploymentId.Value
                    }),
                    AdditionalDescription = taskDocument.Document.AdditionalDescription,
                    ServerNodeId = taskDocument.Document.ServerNodeId,
                    StartTime = taskDocument.Document.StartTime,
                    CompletedTime = taskDocument.Document.CompletedTime,
                    DurationSeconds = taskDocument.Document.DurationSeconds,
                    HasWarningsOrErrors = taskDocument.Document.HasWarningsOrErrors,
                    ServerVersion = taskDocument.Document.ServerVersion
                };
            // State and LastModified are applied through WithPropertyValue after construction
            // instead of in the initializer, so the imported task keeps the exported status and
            // modification time.
            serverTask
                .WithPropertyValue(x => x.State, taskDocument.Document.State)
                .WithPropertyValue(x => x.LastModified, taskDocument.Document.LastModified)
                ;

            // The tenant is optional. For an untenanted task no tenant import is triggered, and
            // TenantId stays as the constructor left it.
            if (taskDocument.Document.TenantId != null)
                serverTask.TenantId = tenantDocumentSource.ImportDocuments(context, [taskDocument.Document.TenantId], breadcrumb).GetMapping(taskDocument.Document.TenantId.Value).TargetId.ToTenantId();
            
            // Built from the target ids, so ProjectId and EnvironmentId must already be assigned.
            // For example, project P and environment E give "/P/E".
            serverTask.ConcurrencyTag = $"/{serverTask.ProjectId}/{serverTask.EnvironmentId}";
            
            Insert(serverTask, context.QueryExecutor);
            
            taskLog.Verbose($"Created task '{serverTask.Name}'");
            // Pairs the exported id with the new task so that callers can translate references to
            // the old task id.
            return new ImportedDocumentMapping<ServerTask, string>(taskDocument.OriginalId, serverTask);
        }
    }
}
