/*
 * Renames server tasks named ExecutionV2 to Deploy and sets their pipeline to V2Resilient. It then
 * labels every task with a null or empty pipeline as V1, unless that task is still New or Queued.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0502DeprecateExecutionV2TaskName : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[ServerTask] SET\n    [Name] = 'Deploy', [ExecutionPipeline] = 'V2Resilient'\nWHERE [Name] = 'ExecutionV2'");
        // Runs after the rename, so renamed tasks already have a pipeline value and are not caught
        // by this update.
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[ServerTask] SET\n    [ExecutionPipeline] = 'V1'\nWHERE ([ExecutionPipeline] IS NULL OR [ExecutionPipeline] = '')\n  AND [State] NOT IN ('New', 'Queued')");
    }
}
