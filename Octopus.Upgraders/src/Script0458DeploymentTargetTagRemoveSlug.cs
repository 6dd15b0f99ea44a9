using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Rekeys DeploymentTargetTag on (Tag, SpaceId) instead of Id. All rows in both tag tables are
/// deleted, so tags and tag assignments must be rebuilt afterwards.
/// </summary>
public class Script0458DeploymentTargetTagRemoveSlug : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Because we're changing the PK of DeploymentTargetTag, we need to drop the foreign key constraint on DeploymentTargetTagMachine
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTagMachine] DROP CONSTRAINT [FK_DeploymentTargetTagMachine_DeploymentTargetTag_TargetTagId];");

        // Drop the existing primary key of DeploymentTargetTag
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTag] DROP CONSTRAINT [PK_DeploymentTargetTag];");

        // Drop the ID column
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTag] DROP COLUMN [Id];");

        // Drop the Slug column
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTag] DROP COLUMN [Slug];");

        // Rename Name column to Tag
        commandExecutor.ExecuteNonQuery("EXEC sp_rename 'DeploymentTargetTag.Name', 'Tag', 'COLUMN';");

        // Recreate PK using Tag and SpaceId
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTag] ADD CONSTRAINT [PK_DeploymentTargetTag] PRIMARY KEY CLUSTERED ([Tag], [SpaceId]);");

        // Drop any existing data from DeploymentTargetTagMachine (this data is not useful anyway)
        commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[DeploymentTargetTagMachine];");
        
        // Drop any existing data from DeploymentTargetTag
        commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[DeploymentTargetTag];");
        
        // Because we're changing the PK of DeploymentTargetTagMachine, we need to drop its primary key constraint
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTagMachine] DROP CONSTRAINT [PK_DeploymentTargetTagMachine];");

        // Update DeploymentTargetTagMachine to use the new PK of DeploymentTargetTag
        // First drop the TargetTagId column
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTagMachine] DROP COLUMN [TargetTagId];");

        // Add the new Tag column
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD [TargetTag] [nvarchar](200) NOT NULL;");

        // Add the new SpaceId column
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD [SpaceId] [nvarchar](50) NOT NULL;");

        // Add a foreign key constraint to DeploymentTargetTagMachine
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD CONSTRAINT [FK_DeploymentTargetTagMachine_DeploymentTargetTag_TargetTag_SpaceId] FOREIGN KEY ([TargetTag], [SpaceId]) REFERENCES [dbo].[DeploymentTargetTag] ([Tag], [SpaceId]) ON DELETE CASCADE;");
    }
}
