/*
 * Rebuilds MessageBusEvent without its Id column, keying it on an identity SequenceNumber instead,
 * all in one batch.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0482DropMessageBusEventIdColumn : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // IDENTITY_INSERT lets the copy keep every existing SequenceNumber. Afterwards the
            // identity continues from the highest copied value, so if that value is 500, the next
            // insert gets 501. The old table is dropped before sp_rename so that the new table can
            // take its name.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[MessageBusEvent] DROP CONSTRAINT IF EXISTS [PK_MessageBusEvent_Id];

CREATE TABLE [dbo].[MessageBusEvent2] (
	[SequenceNumber] [bigint] IDENTITY(1,1) NOT NULL,
	[JSON] [nvarchar](max) NOT NULL,
	[PayloadType] [varchar](400) NULL,
	[Created] [datetimeoffset](7) NOT NULL,

    CONSTRAINT [PK_MessageBusEvent_SequenceNumber] PRIMARY KEY CLUSTERED ([SequenceNumber] ASC)
);

SET IDENTITY_INSERT [dbo].[MessageBusEvent2] ON;

INSERT INTO [dbo].[MessageBusEvent2] ([SequenceNumber], [JSON], [PayloadType], [Created])
SELECT [SequenceNumber], [JSON], [PayloadType], [Created]
FROM [dbo].[MessageBusEvent]
ORDER BY [SequenceNumber];

SET IDENTITY_INSERT [dbo].[MessageBusEvent2] OFF;

DROP TABLE [dbo].[MessageBusEvent];

EXEC sp_rename 'MessageBusEvent2', 'MessageBusEvent';");
        }
    }
}
