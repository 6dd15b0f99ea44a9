/*
 * Adds a nullable ResilientStatus column of up to 50 characters to dbo.ServerTask. Existing tasks
 * keep NULL in it, and export sets are not touched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0518AddResilientStatusToServerTask : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[ServerTask] ADD [ResilientStatus] NVARCHAR(50) NULL
                                        """);
    }
}
