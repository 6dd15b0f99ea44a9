/*
 * Changes MessageBusCursor.ConsumerGroupId to NVARCHAR(850) NOT NULL while keeping the column
 * unique and indexed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0383ShortenConsumerGroupIdColumn : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SQL Server will not alter a column that a constraint or index depends on. Both are
        // therefore dropped first, with IF EXISTS guards, and recreated afterwards. The ALTER
        // fails if any stored value is longer than 850 characters.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[MessageBusCursor] DROP CONSTRAINT IF EXISTS [UQ_MessageBusCursor_ConsumerGroupIdUnique]
DROP INDEX IF EXISTS [IX_MessageBusCursor_ConsumerGroupId] ON [dbo].[MessageBusCursor]
ALTER TABLE [dbo].[MessageBusCursor] ALTER COLUMN [ConsumerGroupId] NVARCHAR(850) NOT NULL
ALTER TABLE [dbo].[MessageBusCursor] ADD CONSTRAINT [UQ_MessageBusCursor_ConsumerGroupIdUnique] UNIQUE([ConsumerGroupId])
CREATE NONCLUSTERED INDEX [IX_MessageBusCursor_ConsumerGroupId] ON [dbo].[MessageBusCursor]
(
    [ConsumerGroupId] ASC
)
");
    }
}
