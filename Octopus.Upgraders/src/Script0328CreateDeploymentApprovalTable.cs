/*
 * Creates the DeploymentApproval table, then a nonclustered index on it. Both statements run as
 * one batch.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0328CreateDeploymentApprovalTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // timestamp is SQL Server's synonym for rowversion. The index leads with LastModified
            // DESC, so it serves lookups by newest first, narrowed by EnvironmentId and ReleaseId.
            // The CREATE TABLE must precede the index.
            commandExecutor.ExecuteNonQuery($@"
CREATE TABLE [dbo].[DeploymentApproval] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeploymentApproval_Id] PRIMARY KEY CLUSTERED,
    [EnvironmentId] [nvarchar](50) NOT NULL ,
    [ReleaseId] [nvarchar](50) NOT NULL,
    [ApprovalId] [nvarchar](120) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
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
