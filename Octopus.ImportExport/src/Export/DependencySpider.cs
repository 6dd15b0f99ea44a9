/*
 * Collects the documents to export from one space, starting from one entry point model type. The
 * public Scan runs inside a unit of work and asks the subclass whether the task arguments are
 * valid. It then binds the query executor and query options to the requested space and hands off
 * to ScanForDocumentsToExport. That method picks the matching root document source and builds an
 * ExportContext shared with the subclass's abstract Scan. It returns the distinct documents that
 * the context's document processor gathered.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.ImportExport.DocumentSources;
using Octopus.Core.Infrastructure.UnitsOfWork;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Spaces;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.ImportExport.Import;

namespace Octopus.ImportExport.Export
{
    abstract class DependencySpider<TEntryPointModel, TEntryPointModelId, TTaskArguments> : IDependencyScanner<TEntryPointModel, TEntryPointModelId, TTaskArguments>
        where TEntryPointModel : IId<TEntryPointModelId>
        where TTaskArguments : ExportTaskArguments<TEntryPointModel>
    {
        readonly IUnitOfWorkExecutor unitOfWorkExecutor;
        readonly IRootDocumentSource[] documentSources;
        readonly ITaskLogFactory taskLogFactory;

        /// <summary>
        /// Subclass hook run before any query. Returning false makes Scan log an error and return
        /// an empty array instead of throwing.
        /// </summary>
        protected abstract bool ArgumentsValid(TTaskArguments taskArguments);

        /// <summary>
        /// Subclass hook that walks dependencies from the root source. It records what it finds
        /// through the context's DocumentProcessor rather than returning it, so the caller reads
        /// the results after the call completes.
        /// </summary>
        protected abstract void Scan(ExportContext context, IRootDocumentSource<TEntryPointModel, TEntryPointModelId> rootDocumentSource, TTaskArguments exportTaskArguments);

        protected DependencySpider(IUnitOfWorkExecutor unitOfWorkExecutor, IRootDocumentSource[] documentSources, ITaskLogFactory taskLogFactory)
        {
            this.unitOfWorkExecutor = unitOfWorkExecutor;
            this.documentSources = documentSources;
            this.taskLogFactory = taskLogFactory;
        }

        public async Task<ExportDocument[]> Scan(SpaceId spaceId, TTaskArguments taskArguments, Server.Extensibility.HostServices.Diagnostics.ITaskLog log, CancellationToken cancellationToken)
        {
            return await unitOfWorkExecutor.Execute<IOctopusQueryExecutor, ExportDocument[]>(
                async (queryExecutor, _) =>
                {
                    // Nothing in this lambda is awaited. The completed task only keeps the lambda
                    // async, and everything after it runs synchronously.
                    await Task.CompletedTask;

                    if (ArgumentsValid(taskArguments))
                    {
                        var partitionDefinition = SpacePartitionsDefinition.SpecificSpace(spaceId);
                        // The executor and the options are bound to the same single-space
                        // partition, so queries made through the context are limited to spaceId.
                        var spaceScopedQueryExecutor = queryExecutor.ForSpaceContext(partitionDefinition);
                        var queryOptions = QueryOptions.ForSpaceContext(partitionDefinition);
                        return ScanForDocumentsToExport(spaceId, taskArguments, spaceScopedQueryExecutor, queryOptions, log);
                    }
                    else
                    {
                        log.Error("Task arguments were invalid");
                        return Array.Empty<ExportDocument>();
                    }
                },
                cancellationToken,
                "Scan");
        }

        ExportDocument[] ScanForDocumentsToExport(SpaceId spaceId,
            TTaskArguments taskArguments,
            IOctopusQueryExecutor spaceScopedQueryExecutor,
            IQueryOptions queryOptions,
            ITaskLog log)
        {
            // If several injected sources implement the root interface for these type arguments,
            // only the first one in the array is used. If none matches, an exception is thrown.
            var rootDocumentSource =
                documentSources.OfType<IRootDocumentSource<TEntryPointModel, TEntryPointModelId>>().FirstOrDefault();
            if (rootDocumentSource == null)
            {
                throw new Exception("Something went really wrong");
            }

            // The context is disposed when this method returns. The return expression below is
            // evaluated before that disposal, so the documents are already copied into an array.
            using var exportContext =
                new ExportContext(spaceScopedQueryExecutor, queryOptions, spaceId, log, taskLogFactory);
            Scan(exportContext, rootDocumentSource, taskArguments);

            // Distinct drops entries that ExportDocument's equality treats as the same, such as
            // one document reached along two dependency paths.
            return exportContext.DocumentProcessor.Documents.Distinct().ToArray();
        }
    }
}
