/*
 * Adds two required SyncStatus columns to Observability.LiveResources in three stages. First it
 * adds them as nullable, then fills every existing row with code 0 and an empty message, and then
 * changes both columns to NOT NULL.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0490AddSyncStatusToLiveResource : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The columns start nullable because the table may already hold rows and no default is
        // given.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Observability].[LiveResources] ADD [SyncStatus_Message] nvarchar(max) NULL;");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Observability].[LiveResources] ADD [SyncStatus_SyncStatusCode] int NULL");
        commandExecutor.ExecuteNonQuery(@"UPDATE [Observability].[LiveResources] SET [SyncStatus_SyncStatusCode] = 0, [SyncStatus_Message] = ''");
        // This must run after the UPDATE, because a row still holding NULL would make the ALTER
        // fail.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [SyncStatus_Message] nvarchar(max) NOT NULL");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [SyncStatus_SyncStatusCode] int NOT NULL");
    }
}
