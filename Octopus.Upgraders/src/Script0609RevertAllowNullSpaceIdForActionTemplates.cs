/*
 * Makes SpaceId required again on ActionTemplate and ActionTemplateVersion. Around each column
 * change, it drops and recreates the SpaceId index and the per-space unique name constraint.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0609RevertAllowNullSpaceIdForActionTemplates : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The index and unique constraint both use SpaceId, so they are dropped before ALTER
        // COLUMN and recreated after it. The ALTER fails if any row has a NULL SpaceId. Template
        // names remain unique within each space.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX [IX_ActionTemplate_SpaceId] ON dbo.ActionTemplate
ALTER TABLE [dbo].[ActionTemplate] DROP CONSTRAINT [UQ_ActionTemplateUniqueNamePerSpace]

ALTER TABLE dbo.ActionTemplate ALTER COLUMN [SpaceId] NVARCHAR(50) NOT NULL

CREATE NONCLUSTERED INDEX [IX_ActionTemplate_SpaceId] ON dbo.ActionTemplate ([SpaceId])
ALTER TABLE [dbo].[ActionTemplate] ADD CONSTRAINT [UQ_ActionTemplateUniqueNamePerSpace] UNIQUE NONCLUSTERED 
(
	[Name] ASC,
	[SpaceId] ASC
)");
        
        // Versions follow the same sequence, with uniqueness covering Name, Version and SpaceId
        // together.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX [IX_ActionTemplateVersion_SpaceId] ON dbo.ActionTemplateVersion
ALTER TABLE [dbo].[ActionTemplateVersion] DROP CONSTRAINT [UQ_ActionTemplateVersionUniqueNameVersionPerSpace]

ALTER TABLE dbo.ActionTemplateVersion ALTER COLUMN [SpaceId] NVARCHAR(50) NOT NULL

CREATE NONCLUSTERED INDEX [IX_ActionTemplateVersion_SpaceId] ON dbo.ActionTemplateVersion ([SpaceId])
ALTER TABLE [dbo].[ActionTemplateVersion] ADD CONSTRAINT [UQ_ActionTemplateVersionUniqueNameVersionPerSpace] UNIQUE NONCLUSTERED 
(
	[Name] ASC,
	[Version] ASC,
	[SpaceId] ASC
)");
    }
}
