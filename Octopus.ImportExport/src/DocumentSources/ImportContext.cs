/*
 * Bundles what an import into one space needs: the dependency document provider, write query
 * executor, database context, id allocator and query options. It also builds an
 * ImportedDocumentProcessor from that provider and database context, and hands out per-project
 * task logs whose correlation ids sit under the root correlation id.
 */
using System;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Core.RelationalStorage;
using Octopus.ImportExport.Import;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.DocumentSources
{
    internal class ImportContext : ImportExportContext
    {
        private readonly ITaskLogFactory taskLogFactory;
        public ImportContext(IDependencyDocumentProvider documentProvider, 
            ITaskLog taskLog, 
            SpaceId spaceId, 
            IWriteQueryExecutor queryExecutor,
            ITaskLogFactory taskLogFactory,
            IQueryOptions queryOptions,
            OctopusDbContext dbContext,
            IIdAllocator idAllocator) : base(taskLog, taskLog.CorrelationId.ToCorrelationId(), taskLogFactory)
        {
            this.taskLogFactory = taskLogFactory;
            this.DocumentProvider = documentProvider;
            this.SpaceId = spaceId;
            this.QueryExecutor = queryExecutor;
            this.QueryOptions = queryOptions;
            DbContext = dbContext;
            IdAllocator = idAllocator;
            // Built from the same provider and database context that this context exposes.
            DocumentProcessor = new ImportedDocumentProcessor(documentProvider, dbContext);
        }

        public IDependencyDocumentProvider DocumentProvider { get; }
        public IImportedDocumentProcessor DocumentProcessor { get; }
        public SpaceId SpaceId { get; }
        public IWriteQueryExecutor QueryExecutor { get; }
        public IQueryOptions QueryOptions { get; }
        public OctopusDbContext DbContext { get; }
        
        public IIdAllocator IdAllocator { get; }
        
        /// <summary>
        /// Builds a task log with correlation id root/type name/id and returns whatever the
        /// callback returns. For example, root R, type Project and id Projects-1 give
        /// R/Project/Projects-1.
        /// </summary>
        private TReturn WithinLogContext<TModel, TReturn>(string id, Func<ITaskLog, TReturn> logCallback)
        {
            var log = taskLogFactory.Create($"{RootCorrelationId}/{typeof(TModel).Name}/{id}".ToCorrelationId());
            return logCallback(log);
        }

        public TReturn WithinProjectLogContext<TReturn>(ProjectId projectId, Func<ITaskLog, TReturn> logCallback)
        {
            // Ensures the Project heading, with id root/Project, before creating the per-project
            // log that sits beneath it.
            EnsureHeading($"{RootCorrelationId}/{nameof(Core.Model.Projects.Project)}".ToCorrelationId(), nameof(Core.Model.Projects.Project), false);
            return WithinLogContext<Core.Model.Projects.Project, TReturn>(projectId.Value, logCallback);
        }
    }
}
