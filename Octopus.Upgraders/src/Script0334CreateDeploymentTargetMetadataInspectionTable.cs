/*
 * Creates the DeploymentTargetMetadataInspection table, which holds metadata captured for a
 * deployment target within a space, with a timestamp. The export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0334CreateDeploymentTargetMetadataInspectionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Id is the clustered primary key, and the extra CapturedAt index serves lookups and
        // ordering by capture time. DeploymentTargetMetadata is the only nullable column.
        // DataVersion is a rowversion that SQL Server updates on every write.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DeploymentTargetMetadataInspection] (
    [Id] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [DeploymentTargetId] [nvarchar](50) NOT NULL,
    [DeploymentTargetMetadata] [nvarchar](max),
    [CapturedAt] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_DeploymentTargetMetadataInspection_Id] PRIMARY KEY CLUSTERED 
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)

CREATE NONCLUSTERED INDEX [IX_DeploymentTargetMetadataInspection_CapturedAt] ON [dbo].[DeploymentTargetMetadataInspection]
(
	[CapturedAt] ASC
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
    }
}
