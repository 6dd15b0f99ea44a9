/*
 * Adds a required Created timestamp to DetectedServerTaskAnomaly in three steps: add it as
 * nullable, copy LastModified into it, then make it NOT NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0562AddingCreatedColumnToDetectedServerTaskAnomaly : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column starts nullable because adding a NOT NULL column with no default fails on a
        // table that already has rows.
        commandExecutor.ExecuteNonQuery("alter table [dbo].[DetectedServerTaskAnomaly] add [Created] datetimeoffset(7) null"); 
        commandExecutor.ExecuteNonQuery("update [dbo].[DetectedServerTaskAnomaly] set [Created] = LastModified");
        // This succeeds only if every row got a non-null value from LastModified in the step
        // above.
        commandExecutor.ExecuteNonQuery("alter table [dbo].[DetectedServerTaskAnomaly] alter column [Created] datetimeoffset(7) not null");
    }
}
