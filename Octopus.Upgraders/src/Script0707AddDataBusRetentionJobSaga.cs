/*
 * Creates a saga storage table and its unique correlation index in the NSB schema, then deletes
 * every row of NSB.SubscriptionRouting. The export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0707AddDataBusRetentionJobSaga : UpgradeScript
    {
        
        const string SchemaName = "NSB";
        const string Endpoint = "CoreEndpoint";
        
        const string SagaName = "DataBusRetentionJobSaga";
        const string IndexFieldName = "DataBusRetentionJobId";
        /// <summary>
        /// The interpolation gives NSB.[CoreEndpoint_DataBusRetentionJobSaga]. It compiles as a
        /// const only because every part it uses is itself a const string.
        /// </summary>
        const string TableName = $"{SchemaName}.[{Endpoint}_{SagaName}]";
        /// <summary>
        /// The correlation column is nullable; its uniqueness comes from the index below, not from
        /// this table definition.
        /// </summary>
        const string CreateTableSql = $@"create table {TableName}(
            Id uniqueidentifier not null,
            Metadata nvarchar(max) not null,
            Data nvarchar(max) not null,
            PersistenceVersion varchar(23) not null,
            SagaTypeVersion varchar(23) not null,
            Concurrency int not null,
            Correlation_{IndexFieldName} uniqueidentifier,
            CONSTRAINT [PK_{SagaName}] PRIMARY KEY ([Id])
        )";

        const string IndexName = $"IX_NSB_CoreEndpoint_DataBusRetentionJobSaga_Correlation_DataBusRetentionJobId";
        /// <summary>
        /// The unique index stops two saga rows sharing a correlation id, and in SQL Server it also
        /// allows only one NULL. INCLUDE copies every other column into the index, so a lookup by
        /// correlation id reads only the index.
        /// </summary>
        const string CreateIndex =
            @$"create unique index {IndexName}
on {TableName} (Correlation_{IndexFieldName})
include ([Id]
,[Metadata]
,[Data]
,[PersistenceVersion]
,[SagaTypeVersion]
,[Concurrency]);";
        
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The table has to exist before the index that refers to it, so these two statements
            // run in this order.
            commandExecutor.ExecuteNonQuery(CreateTableSql);
            commandExecutor.ExecuteNonQuery(CreateIndex);

            // This deletes every subscription routing row, not only the rows that concern this
            // saga.
            commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
        }
    }
}
