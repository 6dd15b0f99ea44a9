/*
 * Makes sure a Jira Service Management integration configuration record exists when the database
 * initializes. It opens a transaction and loads the record under the store's singleton id. If the
 * record is found, it returns early; otherwise it inserts a default configuration and commits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.Extensions.Infrastructure;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;

internal class JiraServiceManagementDatabaseInitializer(Lazy<IRawRelationalStore> relationalStoreFactory)
    : ExecuteWhenDatabaseInitializes
{
    public override async Task Execute(CancellationToken cancellationToken)
    {
        using var storeTransaction = await relationalStoreFactory.Value.BeginTransactionAsync(nameof(JiraServiceManagementDatabaseInitializer)+".Execute", cancellationToken);
        var config = await storeTransaction.LoadAsync<JiraServiceManagementIntegrationConfiguration>(JiraServiceManagementIntegrationConfigurationStore.SingletonId, cancellationToken);
        // Returning here leaves an existing configuration as it is, so a later startup does not
        // replace saved settings with defaults.
        if (config is not null)
        {
            return;
        }

        config = new JiraServiceManagementIntegrationConfiguration();
        await storeTransaction.InsertAsync(config, cancellationToken);
        await storeTransaction.CommitAsync(cancellationToken);
    }
}
