/*
 * Adds a nullable StepCompleted bit column to Executions.StepExecutionBase. Existing rows hold
 * NULL, which is distinct from 0, until a value is written. Export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0520AddStepCompletedToStepExecutionBase : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [Executions].[StepExecutionBase] ADD [StepCompleted] bit NULL;
                                        """);
    }
}
