/*
 * Creates the InsightsWorkspace table, which holds named workspaces within a space with project,
 * tenant, time zone, logo and icon settings, plus a JSON document. The export set is left
 * unchanged.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0336AddInsightsWorkspaceTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context){}
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The primary key on Id is nonclustered so that the clustered index can be on SpaceId,
        // which stores a space's workspaces together. The unique constraint on SpaceId and Name
        // lets the same name appear in different spaces but rejects a second workspace with that
        // name in one space. ProjectIds, TenantTagIds and TenantIds are nvarchar(max) and
        // nullable, so no length limit applies to what they hold. DataVersion is a rowversion that
        // SQL Server maintains on each write.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[InsightsWorkspace] (
                    [Id] [nvarchar](50) NOT NULL,
                    [Name] [nvarchar](200) NOT NULL,
                    [Description] [nvarchar](1000) NULL,
                    [SpaceId] [nvarchar](50) NOT NULL,
                    [ProjectIds] [nvarchar](max) NULL,
                    [TenantMode] [nvarchar](30) NOT NULL,
                    [TenantTagIds] [nvarchar](max) NULL,
                    [TenantIds] [nvarchar](max) NULL,
                    [TimeZone] [nvarchar](50) NOT NULL,
                    [LogoAttachmentKey] [nvarchar](50) NULL,
                    [LogoAttachmentMimeType] [nvarchar](50) NULL,
                    [IconId] [nvarchar](50) NULL,
                    [IconColor] [nvarchar](50) NULL,
                    [JSON] [nvarchar](max) NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    CONSTRAINT [PK_InsightsWorkspace_Id] PRIMARY KEY NONCLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE CLUSTERED INDEX [IX_InsightsWorkspace_SpaceId] ON [dbo].[InsightsWorkspace]
                (
                    [SpaceId] ASC
                )

                ALTER TABLE [dbo].[InsightsWorkspace] ADD CONSTRAINT [UQ_InsightsWorkspaceUniqueNamePerSpace] UNIQUE
                (
                    [SpaceId],
	                [Name]
                )
");
    }
}
