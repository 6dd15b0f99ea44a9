/*
 * Creates PackageAcquisitionExecution, tied with ON DELETE CASCADE to a row of
 * Executions.DeploymentExecutions, the name given by Script0461UseDefaultEFBehavioursExecutionsV2,
 * so it must run after that rename. DataVersion is a rowversion that SQL Server sets on every
 * insert and update.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0462AddPackageAcquisition : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[PackageAcquisitionExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [HasCompleted] bit NOT NULL,
    CONSTRAINT [PK_PackageAcquisitionExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_PackageAcquisitionExecution_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]) ON DELETE CASCADE
);
                ");
        // Because the index is unique, there can be at most one package acquisition row per
        // deployment execution.
        commandExecutor.ExecuteNonQuery(@"
CREATE UNIQUE INDEX [IX_PackageAcquisitionExecution_DeploymentExecutionId] ON [Executions].[PackageAcquisitionExecution] ([DeploymentExecutionId]);
                ");
    }
}
