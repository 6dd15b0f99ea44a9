/*
 * Adds a nullable SyncRevision column of up to 200 characters to the application source table.
 * Existing rows get NULL and nothing is backfilled, while the export set is left as is.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0624AddSyncRevisionToArgoCDApplicationSource : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [SyncRevision] NVARCHAR(200) NULL");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // This table is not exported, so this is a noop
    }
}
