/*
 * Creates the BulkDeployment table, with a clustered primary key on Id. The export-set step does
 * nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0394CreateBulkDeploymentTables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Every column except the two queue times is NOT NULL. Each row must therefore supply the
        // task, user, project, release and space ids, the three bit flags and the JSON document,
        // while QueueTime and QueueTimeExpiry may stay empty.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[BulkDeployment] (
    [Id] [nvarchar](50) NOT NULL,
    [TaskId] [nvarchar](50) NOT NULL,
    [UserId] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL,
    [ReleaseId] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ForcePackageDownload] [bit] NOT NULL,
    [ForcePackageRedeployment] [bit] NOT NULL,
    [UseGuidedFailure] [bit] NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [QueueTime] [datetimeoffset](7) NULL,
    [QueueTimeExpiry] [datetimeoffset](7) NULL,
    CONSTRAINT [PK_BulkDeployment_Id] PRIMARY KEY CLUSTERED 
    (
        [Id] ASC
    )
)");
    }
}
