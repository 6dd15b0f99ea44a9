/*
 * Creates the MessageBusCursor table, which holds a sequence number, JSON and last-modified time
 * per consumer group; export sets are not touched. Unlike MessageBusEvent, SequenceNumber here is
 * a plain bigint, so whoever writes the row must supply its value.
 */
#nullable enable
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0287CreateMessageBusCursorTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The UNIQUE constraint on ConsumerGroupId allows at most one cursor row per consumer
        // group, and an insert for a group that already has a row fails. A separate nonclustered
        // index on the same column is created alongside it.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[MessageBusCursor] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SequenceNumber] [bigint] NOT NULL,
                    [ConsumerGroupId] [nvarchar](200) NOT NULL,
                    [JSON] [nvarchar](max) NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_MessageBusCursor_Id] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [UQ_MessageBusCursor_ConsumerGroupIdUnique] UNIQUE([ConsumerGroupId])
                )

                CREATE NONCLUSTERED INDEX [IX_MessageBusCursor_ConsumerGroupId] ON [dbo].[MessageBusCursor]
                (
	                [ConsumerGroupId] ASC
                )
            ");
    }
}
