/*
 * Moves the references held in DeploymentProcess.RelatedDocumentIds into rows of RelatedDocument,
 * rewrites a view that read that column, backs up the old values, and then drops the column. The
 * four commands must run in this order, because the first and third read the column that the last
 * one removes.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0383MigrateDeploymentProcessRelatedDocumentIds : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each process's RelatedDocumentIds value is split into one row per reference, and only
        // references that start with one of eight prefixes are kept. The CASE maps each prefix to
        // the related table name, so 'Machines-1' becomes 'Machine' and 'Environments-2' becomes
        // 'DeploymentEnvironment'. Because the filter and the CASE list the same prefixes, the
        // CASE never yields NULL. Each row records 'DeploymentProcess' as its own table.
        commandExecutor.ExecuteNonQuery(@"
INSERT INTO [RelatedDocument] ([Id], [RelatedDocumentId],[Table], [RelatedDocumentTable])
SELECT
    Id,
    r.Value,
    'DeploymentProcess',
    CAST(CASE
        WHEN r.Value like 'ActionTemplates-%' THEN 'ActionTemplate'
        WHEN r.Value like 'WorkerPools-%' THEN 'WorkerPool'
        WHEN r.Value like 'Machines-%' THEN 'Machine'
        WHEN r.Value like 'Accounts-%' THEN 'Account'
        WHEN r.Value like 'Environments-%' THEN 'DeploymentEnvironment'
        WHEN r.Value like 'Channels-%' THEN 'Channel'
        WHEN r.Value like 'TagSets-%' THEN 'TagSet'
        WHEN r.Value like 'Teams-%' THEN 'Team'
    END
    AS VARCHAR(40)) 
FROM [DeploymentProcess] dp
cross apply (
select *
    from [dbo].[fnSplitReferenceCollectionAsTable](dp.RelatedDocumentIds)
    where value like 'ActionTemplates-%'
       or value like 'WorkerPools-%'
       or value like 'Machines-%'
       or value like 'Accounts-%'
       or value like 'Environments-%'
       or value like 'Channels-%'
       or value like 'TagSets-%'
       or value like 'Teams-%' 
) as r
");

        // Alter the view to not use the RelatedDocumentIds column BEFORE that column is removed
        commandExecutor.ExecuteNonQuery(@"
	ALTER VIEW [dbo].[Release_WithDeploymentProcess]
	AS
	SELECT 
		[Release].[Id] as Release_Id
		,[Release].[Version] as Release_Version
		,[Release].[Assembled] as Release_Assembled
		,[Release].[ProjectId] as Release_ProjectId
		,[Release].[ChannelId] as Release_ChannelId
		,[Release].[ProjectVariableSetSnapshotId] as Release_ProjectVariableSetSnapshotId
		,[Release].[ProjectDeploymentProcessSnapshotId] as Release_ProjectDeploymentProcessSnapshotId
		,[Release].[JSON] as Release_JSON
		,[Release].[SpaceId] as Release_SpaceId
		,DP.[Id] as DeploymentProcess_Id
		,DP.[OwnerId] as DeploymentProcess_OwnerId
		,DP.[IsFrozen] as DeploymentProcess_IsFrozen
		,DP.[Version] as DeploymentProcess_Version
		,DP.[JSON] as DeploymentProcess_JSON
		,DP.[SpaceId] AS DeploymentProcess_SpaceId
		,Project.[Name] AS Project_Name
	  FROM [dbo].[Release] as Release
	  INNER JOIN [dbo].[DeploymentProcess] as DP on DP.[Id] = [Release].[ProjectDeploymentProcessSnapshotId]
	  INNER JOIN [dbo].[Project] as Project on Project.[Id] = [Release].[ProjectId]
                ");
        // SELECT INTO creates the backup table, so this fails if a table with that name already
        // exists. Processes whose value is NULL or empty are not copied.
        commandExecutor.ExecuteNonQuery(@"
SELECT Id, RelatedDocumentIds INTO [dbo].[Script0383_RelatedDocuments_backup]
FROM DeploymentProcess
WHERE RelatedDocumentIds is not null and len(RelatedDocumentIds) > 0
");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [DeploymentProcess] DROP COLUMN [RelatedDocumentIds]");
    }
}
