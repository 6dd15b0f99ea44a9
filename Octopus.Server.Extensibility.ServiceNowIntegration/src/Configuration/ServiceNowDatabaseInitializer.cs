/*
 * Makes sure a ServiceNow integration configuration document exists when the database initializes.
 * Execute resolves the lazy store only at this point and opens a read-committed transaction. It
 * then loads the document stored under "servicenow-integration". If none is found, it inserts a
 * new document with default values and commits.
 */
using System.Data;
using Octopus.Core.RelationalStorage;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.Extensions.Infrastructure;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Configuration
{
    public class ServiceNowDatabaseInitializer : ExecuteWhenDatabaseInitializes
    {
        private readonly Lazy<IRawRelationalStore> relationalStoreFactory;

        public ServiceNowDatabaseInitializer(Lazy<IRawRelationalStore> relationalStoreFactory)
        {
            this.relationalStoreFactory = relationalStoreFactory;
        }
        
        public override async Task Execute(CancellationToken cancellationToken)
        {
            using var relationalTransaction = await relationalStoreFactory.Value.BeginTransactionAsync("ServiceNowDatabaseInitializer.Execute", cancellationToken, IsolationLevel.ReadCommitted);
            
            var connectivityCheckConnection = await relationalTransaction.LoadAsync<ServiceNowIntegrationConfiguration>("servicenow-integration", cancellationToken);
            if (connectivityCheckConnection != null)
            {
                // An existing document is returned as found, and nothing is written or committed.
                // Saved connections and flags are never reset here.
                return;
            }

            connectivityCheckConnection = new ServiceNowIntegrationConfiguration();
            await relationalTransaction.InsertAsync(connectivityCheckConnection, cancellationToken);
            await relationalTransaction.CommitAsync(cancellationToken);
        }
    }
}
