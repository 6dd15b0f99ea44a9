using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Replaces single-column DataVersion indexes with (SpaceId, DataVersion) indexes named
/// IX_&lt;Table&gt;_SpaceId_DataVersion across the space-scoped tables.
/// </summary>
public class Script0489ReworkDataVersionIndexes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    /// <summary>
    /// Every drop uses IF EXISTS, so each statement succeeds whether or not the old index is
    /// present. The drop of the SpaceId_DataVersion name before each CREATE means the create does
    /// not fail on a name clash if that index already exists.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // Feed
        //   - RangeIndex_Feed_SpaceId_DataVersion already exists that does this, but octopus names the index IX_Feed_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Feed_DataVersion] ON [dbo].[Feed]
DROP INDEX IF EXISTS [IX_Feed_SpaceId_DataVersion] ON [dbo].[Feed]
CREATE INDEX [IX_Feed_SpaceId_DataVersion] ON [dbo].[Feed] ([SpaceId], [DataVersion])");

        // Certificate
        //   - RangeIndex_Certificate_SpaceId_DataVersion already exists that does this, but octopus names the index IX_Certificate_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Certificate_DataVersion] ON [dbo].[Certificate]
DROP INDEX IF EXISTS [IX_Certificate_SpaceId_DataVersion] ON [dbo].[Certificate]
CREATE INDEX [IX_Certificate_SpaceId_DataVersion] ON [dbo].[Certificate] ([SpaceId], [DataVersion])");
        
        // Account
        //   - RangeIndex_Account_SpaceId_DataVersion already exists that does this, but octopus names the index IX_Account_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Account_DataVersion] ON [dbo].[Account]
DROP INDEX IF EXISTS [IX_Account_SpaceId_DataVersion] ON [dbo].[Account]
CREATE INDEX [IX_Account_SpaceId_DataVersion] ON [dbo].[Account] ([SpaceId], [DataVersion])");

        // DeploymentEnvironment
        //   - RangeIndex_DeploymentEnvironment_SpaceId_DataVersion already exists that does this, but octopus names the index IX_DeploymentEnvironment_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_DeploymentEnvironment_DataVersion] ON [dbo].[DeploymentEnvironment]
DROP INDEX IF EXISTS [IX_DeploymentEnvironment_SpaceId_DataVersion] ON [dbo].[DeploymentEnvironment]
CREATE INDEX [IX_DeploymentEnvironment_SpaceId_DataVersion] ON [dbo].[DeploymentEnvironment] ([SpaceId], [DataVersion])");

        // GitCredential
        //   - RangeIndex_GitCredential_SpaceId_DataVersion already exists that does this, but octopus names the index IX_GitCredential_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_GitCredential_SpaceId_DataVersion] ON [dbo].[GitCredential]
CREATE INDEX [IX_GitCredential_SpaceId_DataVersion] ON [dbo].[GitCredential] ([SpaceId], [DataVersion])");

        // Lifecycle
        //   - RangeIndex_Lifecycle_SpaceId_DataVersion already exists that does this, but octopus names the index IX_Lifecycle_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Lifecycle_DataVersion] ON [dbo].[Lifecycle]
DROP INDEX IF EXISTS [IX_Lifecycle_SpaceId_DataVersion] ON [dbo].[Lifecycle]
CREATE INDEX [IX_Lifecycle_SpaceId_DataVersion] ON [dbo].[Lifecycle] ([SpaceId], [DataVersion])");

        // Machine
        //   - RangeIndex_Machine_SpaceId_DataVersion already exists that does this, but octopus names the index IX_Machine_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Machine_DataVersion] ON [dbo].[Machine]
DROP INDEX IF EXISTS [IX_Machine_SpaceId_DataVersion] ON [dbo].[Machine]
CREATE INDEX [IX_Machine_SpaceId_DataVersion] ON [dbo].[Machine] ([SpaceId], [DataVersion])");

        // Worker
        //   - RangeIndex_Worker_SpaceId_DataVersion already exists that does this, but octopus names the index IX_Worker_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Worker_DataVersion] ON [dbo].[Worker]
DROP INDEX IF EXISTS [IX_Worker_SpaceId_DataVersion] ON [dbo].[Worker]
CREATE INDEX [IX_Worker_SpaceId_DataVersion] ON [dbo].[Worker] ([SpaceId], [DataVersion])");

        // Proxy
        //   - RangeIndex_Proxy_SpaceId_DataVersion already exists that does this, but octopus names the index IX_Proxy_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Proxy_DataVersion] ON [dbo].[Proxy]
DROP INDEX IF EXISTS [IX_Proxy_SpaceId_DataVersion] ON [dbo].[Proxy]
CREATE INDEX [IX_Proxy_SpaceId_DataVersion] ON [dbo].[Proxy] ([SpaceId], [DataVersion])");

        // MachinePolicy
        //   - RangeIndex_MachinePolicy_SpaceId_DataVersion already exists that does this, but octopus names the index IX_MachinePolicy_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_MachinePolicy_DataVersion] ON [dbo].[MachinePolicy]
DROP INDEX IF EXISTS [IX_MachinePolicy_SpaceId_DataVersion] ON [dbo].[MachinePolicy]
CREATE INDEX [IX_MachinePolicy_SpaceId_DataVersion] ON [dbo].[MachinePolicy] ([SpaceId], [DataVersion])");

        // Channel
        //   - Channel already has RangeIndex_Channel_SpaceId_DataVersion
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Channel_DataVersion] ON [dbo].[Channel]");

        // DeploymentSettings
        //   - DeploymentSettings should have a SpaceId column, but has been created incorrectly so we need to drop and recreate with SpaceId.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_DeploymentSettings_DataVersion] ON [dbo].[DeploymentSettings]
DROP INDEX IF EXISTS [IX_DeploymentSettings_SpaceId_DataVersion] ON [dbo].[DeploymentSettings]
CREATE INDEX [IX_DeploymentSettings_SpaceId_DataVersion] ON [dbo].[DeploymentSettings] ([SpaceId], [DataVersion])");

        // Project
        //   - Project has RangeIndex_Project_SpaceId_DataVersion, but Octopus has names the index IX_Project_SpaceId_DataVersion, so to have a similar impact we create IX_Project_SpaceId_DataVersion.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Project_DataVersion] ON [dbo].[Project]
DROP INDEX IF EXISTS [IX_Project_SpaceId_DataVersion] ON [dbo].[Project]
CREATE INDEX [IX_Project_SpaceId_DataVersion] ON [dbo].[Project] ([SpaceId], [DataVersion])");

        // ProjectGroup
        //   - Project group has RangeIndex_ProjectGroup_SpaceId_DataVersion, but octopus has IX_ProjectGroup_SpaceId_DataVersion.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_ProjectGroup_DataVersion] ON [dbo].[ProjectGroup]
DROP INDEX IF EXISTS [IX_ProjectGroup_SpaceId_DataVersion] ON [dbo].[ProjectGroup]
CREATE INDEX [IX_ProjectGroup_SpaceId_DataVersion] ON [dbo].[ProjectGroup] ([SpaceId], [DataVersion])");

        // Subscription
        //   - RadeIndex_Subscription_Space_DataVersion already exists that does this, but octopus names the index IX_Subscription_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Subscription_DataVersion] ON [dbo].[Subscription]
DROP INDEX IF EXISTS [IX_Subscription_SpaceId_DataVersion] ON [dbo].[Subscription]
CREATE INDEX [IX_Subscription_SpaceId_DataVersion] ON [dbo].[Subscription] ([SpaceId], [DataVersion])");

        // TagSet
        //   - RangeIndex_TagSet_SpaceId_DataVersion already exists that does this, but octopus names the index IX_TagSet_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_TagSet_DataVersion] ON [dbo].[TagSet]
DROP INDEX IF EXISTS [IX_TagSet_SpaceId_DataVersion] ON [dbo].[TagSet]
CREATE INDEX [IX_TagSet_SpaceId_DataVersion] ON [dbo].[TagSet] ([SpaceId], [DataVersion])");

        // Tenant
        //   - Is being consumed from SpaceId_DataVersion, so just drop IX_Tenant_DataVersion.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_Tenant_DataVersion] ON [dbo].[Tenant]");

        // WorkerPool
        //   - RangeIndex_WorkerPool_SpaceId_DataVersion already exists that does this, but octopus names the index IX_WorkerPool_SpaceId_DataVersion, so drop it and recreate.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX IF EXISTS [IX_WorkerPool_DataVersion] ON [dbo].[WorkerPool]
DROP INDEX IF EXISTS [IX_WorkerPool_SpaceId_DataVersion] ON [dbo].[WorkerPool]
CREATE INDEX [IX_WorkerPool_SpaceId_DataVersion] ON [dbo].[WorkerPool] ([SpaceId], [DataVersion])");
    }
}
