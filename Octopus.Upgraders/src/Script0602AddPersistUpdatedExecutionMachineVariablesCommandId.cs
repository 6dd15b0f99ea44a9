/*
 * Adds a nullable nvarchar(max) PersistUpdatedExecutionMachineVariablesCommandId column to
 * UpdateMachinesInDeploymentExecution. Because it allows NULL, existing rows need no default and
 * simply hold NULL.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0602AddPersistUpdatedExecutionMachineVariablesCommandId : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[UpdateMachinesInDeploymentExecution] ADD [PersistUpdatedExecutionMachineVariablesCommandId] nvarchar(max) NULL;");
    }
}
