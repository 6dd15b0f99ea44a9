/*
 * Creates the dbo.RunbookTag table, which pairs runbooks with tags, then adds one index on each of
 * its two columns. The export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0705CreateRunbookTagsTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// The composite key (RunbookId, TagId) stops a tag appearing twice on one runbook. The
        /// foreign key means every RunbookId must already exist in dbo.Runbook, so that table has
        /// to exist before this script runs.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // RunbookTag table
            commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[RunbookTag] (
                    [RunbookId] [nvarchar](50) NOT NULL,
                    [TagId] [nvarchar](200) NOT NULL,
                    CONSTRAINT [PK_RunbookTag] PRIMARY KEY CLUSTERED
                    (
                        [RunbookId] ASC,
                        [TagId] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_RunbookTag_Runbook] FOREIGN KEY ([RunbookId])
                        REFERENCES [dbo].[Runbook] ([Id])
                )
            ");

            // Both CREATE INDEX statements go to the server as one batch. The TagId index serves
            // lookups by tag, which the RunbookId-first clustered key cannot serve on its own.
            commandExecutor.ExecuteNonQuery(@"
                CREATE INDEX [IX_RunbookTag_RunbookId] ON [dbo].[RunbookTag]
                (
                    [RunbookId] ASC
                )

                CREATE INDEX [IX_RunbookTag_TagId] ON [dbo].[RunbookTag]
                (
                    [TagId] ASC
                )
            ");
        }
    }
}
