/*
 * Creates the ProjectIntents table, which stores JSON documents per project and space, and links
 * each row to its Project. The export-set upgrade does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0354CreateProjectIntentsTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // ON DELETE CASCADE removes a project's intents when that Project row is deleted. WITH
        // CHECK means rows added later must reference an existing project.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ProjectIntents] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProjectIntents_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [dbo].[ProjectIntents]  WITH CHECK ADD  CONSTRAINT [FK_ProjectIntents_ProjectId] FOREIGN KEY([ProjectId])
REFERENCES [dbo].[Project] ([Id])
ON DELETE CASCADE
            ");
    }
}
