/*
 * Creates the HalibutMessageQueueItem table. It stores messages grouped by endpoint and direction,
 * in the order they were inserted. The export set is left unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0312HalibutMessageQueueItemTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SequenceNumber is an identity column that starts at 1 and rises with every insert in the
        // table. Messages written to one Endpoint and Direction therefore get increasing numbers,
        // such as 4, 7 and 9 when other streams insert in between. The clustered index stores rows
        // by Endpoint, then Direction, then SequenceNumber, so each stream stays in insertion
        // order. The primary key on Id is nonclustered and only enforces uniqueness.
        commandExecutor.ExecuteNonQuery(
            @"
                CREATE TABLE [dbo].[HalibutMessageQueueItem] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SequenceNumber] [bigint] IDENTITY(1,1) NOT NULL,
                    [Endpoint] [nvarchar](50) NOT NULL,
                    [Direction] [nvarchar](8) NOT NULL,
                    [MessageType] [nvarchar](15) NOT NULL,
                    [RequestId] [nvarchar](260) NOT NULL,
                    [JSON] [nvarchar](max) NOT NULL,
                    CONSTRAINT [PK_HalibutMessageQueueItem_Id] PRIMARY KEY NONCLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE CLUSTERED INDEX [IX_HalibutMessageQueueItem_SequenceNumber] ON [dbo].[HalibutMessageQueueItem]
                (
                    [Endpoint] ASC,
                    [Direction] ASC,
                    [SequenceNumber] ASC
                )
");
    }
}
