/*
 * Creates dbo.TargetTag, which links machines to tags and keeps each tag's name beside its id,
 * then indexes both key columns.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0706CreateTargetTagTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The key on (MachineId, TagId) allows each tag only once per machine. The foreign key
            // requires MachineId to exist in dbo.Machine, and without a cascade rule it blocks
            // deleting a machine while tag rows still point at it.
            commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[TargetTag] (
                    [MachineId] [nvarchar](50) NOT NULL,
                    [TagId] [nvarchar](200) NOT NULL,
                    [TagName] [nvarchar](2000) NOT NULL,
                    CONSTRAINT [PK_TargetTag] PRIMARY KEY CLUSTERED
                    (
                        [MachineId] ASC,
                        [TagId] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_TargetTag_Machine] FOREIGN KEY ([MachineId])
                        REFERENCES [dbo].[Machine] ([Id])
                )
            ");

            // The indexes run as one batch after the table exists. The TagId index serves searches
            // by tag, which the MachineId-first key cannot.
            commandExecutor.ExecuteNonQuery(@"
                CREATE INDEX [IX_TargetTag_MachineId] ON [dbo].[TargetTag]
                (
                    [MachineId] ASC
                )

                CREATE INDEX [IX_TargetTag_TagId] ON [dbo].[TargetTag]
                (
                    [TagId] ASC
                )
            ");
        }
    }
}
