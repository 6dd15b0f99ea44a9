/*
 * Carries what an export pass needs: the query executor, query options, target space and task
 * logging, plus an ExportDocumentProcessor that remembers which documents have already been
 * exported. Document sources such as FeedDocumentSource call DocumentProcessor.Process through
 * this context, so each document is logged only the first time one processor sees it. The
 * LoadRequired and LoadManyRequired helpers pass straight through to the query executor.
 */
#nullable enable

using System.Collections.Generic;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.DocumentSources
{
    internal class ExportContext : ImportExportContext
    {
        readonly ITaskLog taskLog;
        readonly ITaskLogFactory taskLogFactory;

        /// <summary>
        /// Starts a fresh export: the heading set begins empty and the root correlation id is taken
        /// from the supplied task log.
        /// </summary>
        public ExportContext(IOctopusQueryExecutor queryExecutor, 
            IQueryOptions queryOptions, 
            SpaceId spaceId, 
            ITaskLog taskLog,
            ITaskLogFactory taskLogFactory)
            : this(
                queryExecutor, 
                queryOptions, 
                spaceId, 
                taskLog, 
                new HashSet<Server.MessageContracts.Diagnostics.CorrelationId>(), 
                taskLog.CorrelationId.ToCorrelationId(),
                taskLogFactory)
        {
        }

        /// <summary>
        /// Used by WithClonedDocumentProcessor to build a sibling context from the existing heading
        /// ids and root id instead of starting new ones.
        /// </summary>
        ExportContext(IOctopusQueryExecutor queryExecutor,
            IQueryOptions queryOptions,
            SpaceId spaceId, 
            ITaskLog taskLog, 
            HashSet<Server.MessageContracts.Diagnostics.CorrelationId> headingCorrelationIds, 
            Server.MessageContracts.Diagnostics.CorrelationId rootCorrelationId, 
            ITaskLogFactory taskLogFactory)
            : base(taskLog, headingCorrelationIds, rootCorrelationId, taskLogFactory)
        {
            this.taskLog = taskLog;
            this.taskLogFactory = taskLogFactory;
            QueryExecutor = queryExecutor;
            QueryOptions = queryOptions;
            SpaceId = spaceId;
            // Each context gets its own processor, and so its own cache of exported document ids;
            // that processor loads documents by id through the same query executor.
            DocumentProcessor = new ExportDocumentProcessor(queryExecutor);
        }

        public IExportDocumentProcessor DocumentProcessor { get; }
        public IOctopusQueryExecutor QueryExecutor { get; }
        public IQueryOptions QueryOptions { get; }
        public SpaceId SpaceId { get; }
        
        public TDocument LoadRequired<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>
        {
            return QueryExecutor.LoadRequired<TDocument, TKey>(id);
        }

        /// <summary>
        /// The string overloads only fix the key type to string and forward to the generic
        /// versions.
        /// </summary>
        public TDocument LoadRequired<TDocument>(string id) where TDocument : class, IId
        {
            return LoadRequired<TDocument, string>(id);
        }

        public List<TDocument> LoadManyRequired<TDocument, TKey>(IEnumerable<TKey> ids) where TDocument : class, IId<TKey>
        {
            return QueryExecutor.LoadManyRequired<TDocument, TKey>(ids);
        }

        public List<TDocument> LoadManyRequired<TDocument>(IEnumerable<string> ids) where TDocument : class, IId
        {
            return LoadManyRequired<TDocument, string>(ids);
        }

        /// <summary>
        /// Returns a new context whose processor starts with a copy of this processor's documents;
        /// Merge uses TryAdd, so no entry is overwritten. Documents processed through the clone are
        /// added only to the clone's cache, so a branch of the export can run without marking them
        /// as exported in this context.
        /// </summary>
        public ExportContext WithClonedDocumentProcessor()
        {
            var result = new ExportContext(QueryExecutor, QueryOptions, SpaceId, taskLog, HeadingCorrelationIds, RootCorrelationId, taskLogFactory);
            result.DocumentProcessor.Merge(DocumentProcessor);
            return result;
        }
    }
}
