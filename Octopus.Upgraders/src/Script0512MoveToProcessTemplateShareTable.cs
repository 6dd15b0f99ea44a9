/*
 * Creates the ProcessTemplateShare table and its ProcessTemplateShareSpace join table, then drops
 * the older ProcessTemplateSpace table; the export set is left alone.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0512MoveToProcessTemplateShareTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The slug constraint allows one share per slug, and SQL Server sets the timestamp
        // DataVersion on every write.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ProcessTemplateShare] 
(
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProcessTemplateShare_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [ProcessTemplateSlug] [nvarchar](50) NOT NULL,
    [SharedToAllSpaces] bit NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
    
ALTER TABLE [ProcessTemplateShare] ADD CONSTRAINT [UQ_ProcessTemplateShareUniquePerProcessTemplateSlug] UNIQUE([ProcessTemplateSlug])");

        // This runs second because its foreign key needs ProcessTemplateShare. Deleting a share
        // cascades to its space rows, and the composite key lists each space once per share.
        commandExecutor.ExecuteNonQuery(@"
            CREATE TABLE [dbo].[ProcessTemplateShareSpace] (
                [ProcessTemplateShareId] NVARCHAR(50) NOT NULL,
                [SpaceId] NVARCHAR(50) NOT NULL,
                CONSTRAINT [PK_ProcessTemplateShareSpace] PRIMARY KEY ([ProcessTemplateShareId], [SpaceId]),
                CONSTRAINT [FK_ProcessTemplateShare_ProcessTemplateShareId] FOREIGN KEY ([ProcessTemplateShareId]) REFERENCES [dbo].[ProcessTemplateShare] ([Id]) ON DELETE CASCADE
            )");

        commandExecutor.ExecuteNonQuery("DROP TABLE IF EXISTS [ProcessTemplateSpace]");
    }
}
