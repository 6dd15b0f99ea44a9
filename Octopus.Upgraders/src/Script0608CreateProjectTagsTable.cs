/*
 * Creates the ProjectTag link table between projects and tag ids, with its key and foreign key,
 * plus one index on each of its two columns.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0608CreateProjectTagsTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The composite primary key on (ProjectId, TagId) rejects the same tag twice for a
        // project. The foreign key requires ProjectId to exist in Project.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[ProjectTag] (
                    [ProjectId] [nvarchar](50) NOT NULL,
                    [TagId] [nvarchar](200) NOT NULL,
                    CONSTRAINT [PK_ProjectTag] PRIMARY KEY CLUSTERED
                    (
                        [ProjectId] ASC,
                        [TagId] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_ProjectTag_Project] FOREIGN KEY ([ProjectId])
                        REFERENCES [dbo].[Project] ([Id])
                )
            ");
        
        // Runs after the table exists. The TagId index serves lookups by tag, which the clustered
        // key cannot do because it is ordered by ProjectId first.
        commandExecutor.ExecuteNonQuery(@"
                CREATE INDEX [IX_ProjectTag_ProjectId] ON [dbo].[ProjectTag]
                (
                    [ProjectId] ASC
                )

                CREATE INDEX [IX_ProjectTag_TagId] ON [dbo].[ProjectTag]
                (
                    [TagId] ASC
                )
            ");
    }
}
