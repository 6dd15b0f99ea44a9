/*
 * Creates the Executions schema if it is missing, then moves six execution-related tables out of
 * dbo into it. Any SQL that refers to these tables must use the Executions prefix afterwards.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0454MovingToExecutionsSchema : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CREATE SCHEMA must be alone in its batch, so it is wrapped in EXEC to run behind the
        // existence check. The check skips creation when the schema already exists.
        commandExecutor.ExecuteNonQuery(@"
IF SCHEMA_ID(N'Executions') IS NULL EXEC(N'CREATE SCHEMA [Executions];');
");
        
        // Each transfer is unguarded and expects its table to still be in dbo.
        commandExecutor.ExecuteNonQuery(@"
ALTER SCHEMA [Executions] TRANSFER [dbo].[ServiceMessageProperty];
");
        
        commandExecutor.ExecuteNonQuery(@"
ALTER SCHEMA [Executions] TRANSFER [dbo].[ServiceMessage];
");
        
        commandExecutor.ExecuteNonQuery(@"
ALTER SCHEMA [Executions] TRANSFER [dbo].[ScriptExecution];
");
        
        commandExecutor.ExecuteNonQuery(@"
ALTER SCHEMA [Executions] TRANSFER [dbo].[ExecutionTargetDetails];
");
        
        commandExecutor.ExecuteNonQuery(@"
ALTER SCHEMA [Executions] TRANSFER [dbo].[DeploymentExecution];
");
        
        // CalamariExecution is the table built by the rename script that replaced
        // MachineExecution.
        commandExecutor.ExecuteNonQuery(@"
ALTER SCHEMA [Executions] TRANSFER [dbo].[CalamariExecution];
");
    }
}
