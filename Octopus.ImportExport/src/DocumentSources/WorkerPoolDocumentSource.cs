/*
 * Exports and imports worker pools. Export marks pools by id for the document processor. Import
 * runs every pool through ImportWorkerPool inside a log context and a child breadcrumb, returning
 * the original-to-target mappings. A pool is matched to an existing one by slug or name. Only when
 * none is found is a new pool inserted, after adjusting it for the target: a dynamic pool becomes
 * static without a cloud license, and the default flag is cleared.
 */
using System.Linq;
using System.Threading;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Licensing;
using Octopus.Core.Model.WorkerPools;
using Octopus.Core.Persistence.Git;
using Octopus.Core.Persistence.Slugs;
using Octopus.Core.RelationalStorage;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.TinyTypes;

namespace Octopus.ImportExport.DocumentSources
{
    class WorkerPoolDocumentSource : DocumentSourceBase<WorkerPool, string>
    {
        readonly ILicenseChecker licenseChecker;
        readonly ISlugProvider<WorkerPool, string> slugProvider;

        public WorkerPoolDocumentSource(ILicenseChecker licenseChecker, ISlugProvider<WorkerPool, string> slugProvider)
        {
            this.licenseChecker = licenseChecker;
            this.slugProvider = slugProvider;
        }

        /// <summary>
        /// A null reference exports nothing.
        /// </summary>
        public void ProcessDocumentsForExport(ExportContext context, WorkerPoolIdOrName workerPoolIdOrName)
        {
            if (workerPoolIdOrName == null)
            {
                return;
            }
            ProcessDocumentsForExport(context, new []{workerPoolIdOrName.Value});
        }

        public void ProcessDocumentsForExport(ExportContext context, string[] workerPoolIds)
        {
            context.DocumentProcessor.Process<WorkerPool>(workerPoolIds, workerPool => context.WithinLogContext<WorkerPool>($"Exported '{workerPool.Name}'"));
        }

        public ImportProcessingResult<WorkerPool, string> ImportDocuments(ImportContext context, WorkerPoolIdOrName[] workerPoolIdsOrNames, ImportExportBreadcrumb importBreadcrumb)
        {
            // Null entries are dropped before the id overload runs.
            var array = workerPoolIdsOrNames.Where(x => x!=null).Select(x => x.Value).ToArray();
            return ImportDocuments(context, array, importBreadcrumb);
        }

        public ImportProcessingResult<WorkerPool, string> ImportDocuments(ImportContext context, string[] workerPoolIds, ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<WorkerPool, ImportProcessingResult<WorkerPool, string>>(taskLog =>
                context.DocumentProcessor.Process<WorkerPool, string>(workerPoolIds, importedWorkerPoolDocument => importBreadcrumb.WithinChildBreadcrumb(importedWorkerPoolDocument.Document, _ => ImportWorkerPool(context, importedWorkerPoolDocument, taskLog), taskLog))
            );
        }

        ImportedDocumentMapping<WorkerPool, string> ImportWorkerPool(ImportContext context, ImportDocument<WorkerPool, string> importedWorkerPoolDocument, ITaskLog taskLog)
        {
            var importedWorkerPool = importedWorkerPoolDocument.Document;

            // Moved into the target space before the lookup and any insert.
            importedWorkerPool.ChangeSpaceId(context.SpaceId);

            // An existing match wins; it becomes the mapping target and the imported copy is not
            // stored.
            var existingWorkerPool = context.QueryExecutor.GetBySlugOrName<WorkerPool>(importedWorkerPool.Slug, importedWorkerPool.Name);
            if (existingWorkerPool == null)
            {
                // A dynamic pool is rebuilt as a StaticWorkerPool with a newly allocated id and a
                // slug derived from its name within the target space. It keeps its name,
                // description, default flag and sort order. Slug derivation runs synchronously
                // without cancellation.
                if (importedWorkerPool.WorkerPoolType == Server.MessageContracts.Features.WorkerPools.WorkerPoolType.Dynamic && !licenseChecker.IsCurrentOctopusCloudLicense())
                {
                    var newId = context.IdAllocator.AllocateId<WorkerPool, string>();
                    var newSlug = slugProvider.DeriveSlugFromName(importedWorkerPool.Name, SlugScoping.ForSpace<WorkerPool>(context.SpaceId), CancellationToken.None).AsSync();
                    importedWorkerPool = new StaticWorkerPool(newId, context.SpaceId, importedWorkerPool.Name, newSlug, importedWorkerPool.Description, importedWorkerPool.IsDefault, importedWorkerPool.SortOrder);
                    taskLog.Warn($"The type for worker pool '{importedWorkerPool.Name}' has been switched to static, as dynamic is only supported in Octopus Cloud.");
                }
                
                // Runs after the static conversion, so converted pools are covered too; a newly
                // created pool is never left marked as default.
                if (importedWorkerPool.IsDefault)
                {
                    importedWorkerPool.ChangeIsDefault(false);
                    taskLog.Warn($"The 'Is Default' flag for worker pool '{importedWorkerPool.Name}' has been set to false, as there should already be a default.");
                }

                Insert(importedWorkerPool, context.QueryExecutor);
                taskLog.Info($"Created new '{importedWorkerPool.Name}'");
                // Pairs the original id with the inserted pool, which for a converted pool carries
                // the newly allocated id.
                return new ImportedDocumentMapping<WorkerPool, string>(importedWorkerPoolDocument.OriginalId, importedWorkerPool);
            }

            taskLog.Info($"Matched existing '{existingWorkerPool.Name}' (Id: {existingWorkerPool.Id}, Slug: {existingWorkerPool.Slug})");
            // Matched pools are returned as they are, with no changes written back.
            return new ImportedDocumentMapping<WorkerPool, string>(importedWorkerPoolDocument.OriginalId, existingWorkerPool);
        }
    }
}
