/*
 * Adds authentication method and type columns to StepExecutionBase, plus a nullable link to a
 * dispatcher execution with its own index and foreign key; export sets need no change.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0618AddingDeploymentTargetDiscoveryStepExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No export set migration is required.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each statement runs as a separate command, so every column is added before the later
        // index and constraint commands refer to it.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [AuthenticationMethod] nvarchar(max) NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [AuthenticationType] nvarchar(max) NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [NewActionDispatcherExecutionId] uniqueidentifier NULL;");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_StepExecutionBase_NewActionDispatcherExecutionId] ON [Executions].[StepExecutionBase] ([NewActionDispatcherExecutionId]);");
        // The foreign key requires each non-null NewActionDispatcherExecutionId to match a
        // BaseDispatcherExecution Id; existing rows hold NULL and so satisfy it.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_BaseDispatcherExecution_NewActionDispatcherExecutionId] FOREIGN KEY ([NewActionDispatcherExecutionId]) REFERENCES [Executions].[BaseDispatcherExecution] ([Id]);");
    }
}
