/*
 * Creates the MessageBusEvent table for stored events with a JSON body, a payload type name and a
 * creation time; export sets are not touched. The database-generated SequenceNumber gives each
 * inserted row an increasing number.
 */
#nullable enable
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0286CreateMessageBusEventTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The primary key on Id is nonclustered so that the clustered index can sit on the
        // identity SequenceNumber. Rows are then stored in the order they are inserted, and reads
        // by sequence range follow that order rather than the order of the string ids.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[MessageBusEvent] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SequenceNumber] [bigint] IDENTITY(1,1) NOT NULL,
                    [JSON] [nvarchar](max) NOT NULL,
                    [PayloadType] [nvarchar](200) NOT NULL,
                    [Created] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_MessageBusEvent_Id] PRIMARY KEY NONCLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE CLUSTERED INDEX [IX_MessageBusEvent_SequenceNumber] ON [dbo].[MessageBusEvent]
                (
	                [SequenceNumber] ASC
                )
            ");
    }
}
