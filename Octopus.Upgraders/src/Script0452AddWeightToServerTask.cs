/*
 * Adds an int Weight column to ServerTask; the named DEFAULT(0) constraint fills existing rows
 * with 0, which lets the column be NOT NULL at once.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0452AddWeightToServerTask : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(
            "ALTER TABLE [dbo].[ServerTask] ADD Weight [int] NOT NULL CONSTRAINT DF_ServerTask_Weight DEFAULT(0)");
    }
}
