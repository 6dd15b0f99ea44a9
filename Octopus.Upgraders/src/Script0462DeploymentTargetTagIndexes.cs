/*
 * Drops the DataVersion and LastModified columns from DeploymentTargetTag and replaces the Id
 * column of DeploymentTargetTagMachine with a clustered primary key on MachineId, TargetTag and
 * SpaceId.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0462DeploymentTargetTagIndexes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTag] DROP COLUMN [DataVersion];");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTag] DROP COLUMN [LastModified];");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTagMachine] DROP COLUMN [Id];");
        // Adding the key fails if existing rows repeat a combination of these three columns.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD CONSTRAINT [PK_DeploymentTargetTagMachine] PRIMARY KEY CLUSTERED ([MachineId], [TargetTag], [SpaceId]);");
        // The key leads with MachineId, so lookups by TargetTag alone need this separate index.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_DeploymentTargetTagMachine_TargetTag] ON [dbo].[DeploymentTargetTagMachine] ([TargetTag]);");
    }
}
