/*
 * Creates PlatformHub tables that record how a project template, identified by slug, is shared. A
 * share row, unique per slug, can mark the template as shared to all spaces, and a child table
 * lists the individual spaces it is shared with. Export sets need no change.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0619CreateProjectTemplateShareTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No export set migration is required.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(
@"CREATE TABLE [PlatformHub].[ProjectTemplateShare] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProjectTemplateShare_Id] PRIMARY KEY CLUSTERED,
    [ProjectTemplateSlug] [nvarchar](210) NOT NULL,
    [SharedToAllSpaces] [bit] NOT NULL,
    [DataVersion] [rowversion] NOT NULL,
    [LastModified] [datetimeoffset] NOT NULL,
    CONSTRAINT UQ_ProjectTemplateShareUniquePerProjectTemplateSlug UNIQUE NONCLUSTERED (ProjectTemplateSlug)
)");

        // Deleting a share removes its space rows through ON DELETE CASCADE. The composite primary
        // key stops one space from being listed twice for the same share.
        commandExecutor.ExecuteNonQuery(
@"CREATE TABLE [PlatformHub].[ProjectTemplateShareSpace] (
    [ProjectTemplateShareId] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    CONSTRAINT [PK_ProjectTemplateShareSpace] PRIMARY KEY CLUSTERED ([ProjectTemplateShareId], [SpaceId]),
    CONSTRAINT [FK_ProjectTemplateShareSpace_ProjectTemplateShare] FOREIGN KEY ([ProjectTemplateShareId]) 
        REFERENCES [PlatformHub].[ProjectTemplateShare]([Id]) ON DELETE CASCADE
)");

        // The primary key leads with ProjectTemplateShareId, so this separate index serves lookups
        // by SpaceId alone.
        commandExecutor.ExecuteNonQuery(
@"CREATE NONCLUSTERED INDEX [IX_ProjectTemplateShareSpace_SpaceId] 
ON [PlatformHub].[ProjectTemplateShareSpace]([SpaceId])");
    }
}
