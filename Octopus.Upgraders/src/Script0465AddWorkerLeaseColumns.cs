/*
 * Adds three columns to Executions.DeploymentExecutions in the SQL upgrade: a nullable
 * FinalStepCompletedAt timestamp and two NOT NULL bit flags; the export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0465AddWorkerLeaseColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeploymentExecutions] ADD [FinalStepCompletedAt] datetimeoffset NULL;");
            // The bit flags need a default to be added as NOT NULL to a table with rows; existing
            // deployments start with both flags false.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeploymentExecutions] ADD [PackageLocksExist] bit NOT NULL CONSTRAINT DF_DeploymentExecutions_PackageLocksExist DEFAULT CAST(0 AS bit);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeploymentExecutions] ADD [WorkersToRelease] bit NOT NULL CONSTRAINT DF_DeploymentExecutions_WorkersToRelease DEFAULT CAST(0 AS bit);");
        }
    }
}
