/*
 * Replaces the DeploymentApproval table with a new, empty one that adds a DeploymentId column.
 * Existing approval rows are discarded rather than migrated, and the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0331AddDeploymentIdToDeploymentApprovals : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Drop and re-create the table. Its a low activity table and we only need to cater for the next week where we may have approvals pending (which rarely happens)
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Dropping first lets the CREATE below reuse the same table name; any pending
            // approvals stored here are lost.
            commandExecutor.ExecuteNonQuery(@"DROP TABLE [dbo].[DeploymentApproval]");

            // DeploymentId is NOT NULL and unique, so each deployment can have at most one
            // approval row. The nonclustered index orders rows by LastModified, newest first, then
            // by environment and release.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DeploymentApproval] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeploymentApproval_Id] PRIMARY KEY CLUSTERED,
    [EnvironmentId] [nvarchar](50) NOT NULL ,
    [ReleaseId] [nvarchar](50) NOT NULL,
    [ApprovalId] [nvarchar](120) NOT NULL,
    [DeploymentId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
    CONSTRAINT [UQ_DeploymentApproval_DeploymentId] UNIQUE([DeploymentId])
)
CREATE NONCLUSTERED INDEX [IX_DeploymentApproval_Deployment] ON [dbo].[DeploymentApproval]
(
	[LastModified] DESC,
	[EnvironmentId] ASC,
    [ReleaseId] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
        }
    }
}
