/*
 * Adds two nullable text columns, FailureReason and PackageWorkerLeasingExecution, to
 * Executions.StepExecutionBase, so existing rows read NULL for both; the export set step does
 * nothing.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0493AddPackageWorkerLeasingData : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // These columns are nullable with no default, so the ALTER succeeds on a table that
            // already holds rows.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[StepExecutionBase] ADD [FailureReason] nvarchar(max) NULL;
                ");
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageWorkerLeasingExecution] nvarchar(max) NULL;
                ");
        }
    }
}
