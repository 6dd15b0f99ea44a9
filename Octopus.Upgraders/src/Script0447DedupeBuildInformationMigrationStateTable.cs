/*
 * Creates a table that tracks per-item state for a build-information dedupe migration, adds
 * indexes on size and finished flag, and registers that migration as not started in
 * DataMigrationState.
 */
using System;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0447DedupeBuildInformationMigrationStateTable: UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Each row records an item's size in bytes and whether its processing has finished or
            // errored. None of these columns allows NULL.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[BuildInformationDedupeMigrationState] ([Id] [nvarchar](50) NOT NULL, 
                              [SizeInBytes] [bigint] NOT NULL,
                              [HasFinished] [bit] NOT NULL,
                              [HasErrored] [bit] NOT NULL,
                        CONSTRAINT [PK_BuildInformationDedupeMigrationState] PRIMARY KEY ([Id]))");

            commandExecutor.ExecuteNonQuery(@"CREATE INDEX IX_BuildInformationDedupeMigrationState_SizeInBytes ON [dbo].[BuildInformationDedupeMigrationState] ([SizeInBytes])");

            commandExecutor.ExecuteNonQuery(@"CREATE INDEX IX_BuildInformationDedupeMigrationState_HasFinished ON [dbo].[BuildInformationDedupeMigrationState] ([HasFinished])");

            // The migration is registered with a fixed Id, the status NotStarted and an empty JSON
            // object.
            commandExecutor.ExecuteNonQuery(@"INSERT INTO [dbo].[DataMigrationState] ([Id], [Type], [Status], [JSON]) VALUES ('DataMigrationStates-4', 'DedupeBuildInformationMigration', 'NotStarted', '{}')");
        }
    }
}
