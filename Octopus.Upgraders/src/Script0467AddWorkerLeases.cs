/*
 * Adds nullable text columns for package feed, package id, package version and worker pool to
 * Executions.PackageAcquisitionExecution, and a NOT NULL WorkerLeases text column to
 * Executions.DeploymentExecutions, in the SQL upgrade; the export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0467AddWorkerLeases : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [PackageFeedId] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [PackageId] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [PackageVersion] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [WorkerPoolId] nvarchar(max) NULL;");
            // The N'' default lets the NOT NULL column be added to a table with existing rows,
            // which all start with an empty string.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeploymentExecutions] ADD [WorkerLeases] nvarchar(max) NOT NULL CONSTRAINT DF_DeploymentExecutions_WorkerLeases DEFAULT N'';");
        }
    }
}
