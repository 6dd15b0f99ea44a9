/*
 * Drops the PrivateSpaceOwner column from the Space table; the export set needs no change.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0366DropPrivateSpaceOwnerColumn : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // The column is removed together with its data.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[Space] 
DROP COLUMN [PrivateSpaceOwner]
");
    }
}
