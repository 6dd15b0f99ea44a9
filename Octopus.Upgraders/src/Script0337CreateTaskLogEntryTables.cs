/*
 * Creates the TaskLogRelationship and TaskLogEntry tables with their indexes. Relationship rows
 * link a CorrelationId to an optional ParentCorrelationId, forming a tree of correlations. Entry
 * rows are log lines tagged with a CorrelationId. Both tables use a nonclustered string Id as
 * primary key and cluster on an identity SequenceNumber. Each table is created before the indexes
 * built on it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0337CreateTaskLogEntryTables : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // SequenceNumber is an identity, so each insert gets the next larger value.
            // ParentCorrelationId is nullable, so a correlation can have no parent.
            commandExecutor.ExecuteNonQuery(@"
                    CREATE TABLE [dbo].[TaskLogRelationship](
	                    [Id] [nvarchar](50) NOT NULL,
	                    [SequenceNumber] bigint NOT NULL IDENTITY,
	                    [ParentCorrelationId] [varchar] (256) NULL,
	                    [CorrelationId] [varchar] (256) NOT NULL,

	                    CONSTRAINT [PK_TaskLogRelationship_Id] PRIMARY KEY NONCLUSTERED 
	                    (
		                    [Id] ASC
	                    )          
                    )
                ");

            // Clustering on the identity column stores rows in insert order, so new rows are
            // appended at the end of the table.
            commandExecutor.ExecuteNonQuery(@"
                    CREATE CLUSTERED INDEX [IX_TaskLogRelationship_SequenceNumber] ON [dbo].[TaskLogRelationship]
                    (
                        [SequenceNumber] ASC
                    )
                ");

            // The unique index allows each CorrelationId only once in this table, so inserting a
            // duplicate fails.
            commandExecutor.ExecuteNonQuery(@"
                    CREATE UNIQUE NONCLUSTERED INDEX [IX_TaskLogRelationship_CorrelationId] ON [dbo].[TaskLogRelationship]
                    (
                        [CorrelationId]
                    )
                ");

            // This index supports finding the child correlations of a given parent.
            commandExecutor.ExecuteNonQuery(@"
                    CREATE NONCLUSTERED INDEX [IX_TaskLogRelationships_ParentCorrelationId] ON [dbo].[TaskLogRelationship]
                    (
                        [ParentCorrelationId]
                    )
                ");

            // Category is limited to 16 characters. Percentage, MessageText and Detail are
            // nullable, so an entry may carry any mix of them.
            commandExecutor.ExecuteNonQuery(@"
                    CREATE TABLE [dbo].[TaskLogEntry](
	                    [Id] [nvarchar](50) NOT NULL,
	                    [SequenceNumber] bigint NOT NULL IDENTITY,
	                    [OccurredAt] [datetimeoffset](7) NOT NULL,
	                    [Category] [nvarchar](16) NOT NULL,
	                    [CorrelationId] [varchar] (256) NOT NULL,
	                    [Percentage] int NULL,
	                    [MessageText] nvarchar(max) NULL,    
	                    [Detail] nvarchar(max) NULL,

	                    CONSTRAINT [PK_TaskLogEntry_Id] PRIMARY KEY NONCLUSTERED 
	                    (
		                    [Id] ASC
	                    )
                    )
                ");

            // As with TaskLogRelationship, clustering on SequenceNumber keeps entries in insert
            // order.
            commandExecutor.ExecuteNonQuery(@"
                    CREATE CLUSTERED INDEX [IX_TaskLogEntry_SequenceNumber] ON [dbo].[TaskLogEntry]
                    (
	                    [SequenceNumber] ASC
                    )
                ");

            // The composite index returns a correlation's entries already ordered by OccurredAt.
            commandExecutor.ExecuteNonQuery(@"
                    CREATE NONCLUSTERED INDEX [IX_TaskLogEntry_CorrelationId_OccurredAt] ON [dbo].[TaskLogEntry]
                    (
	                    [CorrelationId] ASC,
	                    [OccurredAt] ASC
                    )
                ");
        }
    }
}
