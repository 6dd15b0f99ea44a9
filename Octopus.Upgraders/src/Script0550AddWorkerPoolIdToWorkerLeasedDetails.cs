/*
 * Adds a nullable WorkerLeasedDetails_WorkerPoolId column to both the worker releasing and the
 * worker leasing execution tables; the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0550AddWorkerPoolIdToWorkerLeasedDetails : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Being nullable, the column is added without rewriting existing rows, which read NULL.
        var updateScript = @"ALTER TABLE [Executions].[BaseWorkerReleasingExecution] ADD [WorkerLeasedDetails_WorkerPoolId] nvarchar(max) NULL;";
        commandExecutor.ExecuteNonQuery(updateScript);

        updateScript = @"ALTER TABLE [Executions].[BaseWorkerLeasingExecution] ADD [WorkerLeasedDetails_WorkerPoolId] nvarchar(max) NULL;";
        commandExecutor.ExecuteNonQuery(updateScript);
    }
}
