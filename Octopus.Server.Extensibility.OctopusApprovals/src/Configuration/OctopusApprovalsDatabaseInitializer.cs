/*
 * Seeds the Octopus Approvals configuration document when the database initializes, all inside one
 * transaction. It loads the document by the store's singleton id and inserts a default document
 * only when none exists, so repeated runs keep whatever is already stored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.Extensions.Infrastructure;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    public class OctopusApprovalsDatabaseInitializer : ExecuteWhenDatabaseInitializes
    {
        /// <summary>
        /// Lazy defers resolving the relational store until Execute runs.
        /// </summary>
        readonly Lazy<IRawRelationalStore> relationalStoreFactory;

        public OctopusApprovalsDatabaseInitializer(Lazy<IRawRelationalStore> relationalStoreFactory)
        {
            this.relationalStoreFactory = relationalStoreFactory;
        }
        
        public override async Task Execute(CancellationToken cancellationToken)
        {
            // The transaction is named from class and method, giving
            // "OctopusApprovalsDatabaseInitializer.Execute". The using disposes it on every exit,
            // including the early return, which leaves it uncommitted.
            using var transaction = await relationalStoreFactory.Value.BeginTransactionAsync($"{nameof(OctopusApprovalsDatabaseInitializer)}.{nameof(Execute)}", cancellationToken);

            var doc = await transaction.LoadAsync<OctopusApprovalsConfiguration>(OctopusApprovalsConfigurationStore.SingletonId, cancellationToken);
            if (doc != null)
            {
                // Avoid clearing any existing state.
                return;
            }

            // The new document takes all of its values from the parameterless constructor.
            doc = new OctopusApprovalsConfiguration
            {
            };

            await transaction.InsertAsync(doc, cancellationToken);

            // Without this commit, the insert would not persist.
            await transaction.CommitAsync(cancellationToken);
        }        
    }
}
