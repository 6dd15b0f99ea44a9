/*
 * Turns the DeploymentApproval table into ServerTaskApproval, keyed by server task and approval
 * provider instead of by deployment. Each step depends on the one before it: add nullable columns,
 * fill them, drop unmatched rows, tighten the constraints, then rename. The key allocation
 * collection is renamed to match.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0337RenameDeploymentApprovalTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The new columns are nullable because existing rows have no values for them until the
            // following update runs.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [DeploymentApproval] ADD
    [ServerTaskId] [nvarchar](50) NULL,
    [ApprovalProviderId] [nvarchar](15) NULL");
            // The join copies each deployment's TaskId and rewrites the Id prefix, so
            // DeploymentApprovals-12 becomes ServerTaskApprovals-12. All rows that match a
            // deployment get the provider servicenow.
            commandExecutor.ExecuteNonQuery(@"
UPDATE [DeploymentApproval]
SET
    ServerTaskId = d.[TaskId],
    Id = REPLACE(da.[Id], 'DeploymentApprovals', 'ServerTaskApprovals'),
    [ApprovalProviderId] = 'servicenow'
FROM [DeploymentApproval] da
INNER JOIN [Deployment] d on [DeploymentId] = d.[Id]");
            // Rows with no matching deployment still have a null ServerTaskId at this point, so
            // deleting them lets the NOT NULL change succeed.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [DeploymentApproval] WHERE [ServerTaskId] is null");
            // The index and unique constraint on DeploymentId are dropped before the columns they
            // cover. The new unique pair allows one approval per provider for each server task.
            commandExecutor.ExecuteNonQuery(@"
DROP INDEX [IX_DeploymentApproval_Deployment] ON [DeploymentApproval]
ALTER TABLE [DeploymentApproval] DROP
    CONSTRAINT [UQ_DeploymentApproval_DeploymentId],
    COLUMN [EnvironmentId], [DeploymentId], [ReleaseId]
ALTER TABLE [DeploymentApproval]
    ALTER COLUMN [ServerTaskId] [nvarchar](50) NOT NULL
ALTER TABLE [DeploymentApproval]
    ALTER COLUMN [ApprovalProviderId] [nvarchar](15) NOT NULL
ALTER TABLE [DeploymentApproval] ADD
    CONSTRAINT [UQ_ServerTaskApproval_ServerTaskApprovalProvider] UNIQUE([ServerTaskId],[ApprovalProviderId])");
            // The primary key is renamed while the table still has its old name, because sp_rename
            // addresses the index through that table name.
            commandExecutor.ExecuteNonQuery("sp_rename 'DeploymentApproval.PK_DeploymentApproval_Id', PK_ServerTaskApproval_Id, 'INDEX'");
            commandExecutor.ExecuteNonQuery("sp_rename 'DeploymentApproval', 'ServerTaskApproval'");
            // Moving the KeyAllocation row to the new collection name means Id allocation
            // continues under ServerTaskApproval.
            commandExecutor.ExecuteNonQuery(@"
UPDATE [dbo].[KeyAllocation]
    SET CollectionName = 'ServerTaskApproval'
    WHERE CollectionName = 'DeploymentApproval'");
        }
    }
}
