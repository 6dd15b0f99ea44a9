/*
 * Rebuilds the EventRelatedDocument table with a new RelatedDocumentIdPrefix column. Its indexes
 * and foreign key are dropped first, then the old table and its primary key are renamed out of the
 * way. A new table is created under the original names and rows are copied across with their
 * original ids. The old table is then dropped, and the foreign key to Event and an index are
 * recreated. Export sets are left unchanged.
 */
using System.Linq;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0276CreateRelatedDocumentIdPrefixColumn : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_EventRelatedDocument_EventId] ON [dbo].[EventRelatedDocument]");
            commandExecutor.ExecuteNonQuery("DROP INDEX [IX_EventRelatedDocument_RelatedDocumentId] ON [dbo].[EventRelatedDocument]");

            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[EventRelatedDocument] DROP CONSTRAINT [FK_EventRelatedDocument_EventId]");

            // Renaming the primary key constraint frees the name PK_EventRelatedDocument for the
            // new table's key.
            commandExecutor.ExecuteNonQuery("EXEC sp_rename 'PK_EventRelatedDocument', 'PK_EventRelatedDocument_Old', 'OBJECT'");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename '[dbo].[EventRelatedDocument]', 'EventRelatedDocument_Old', 'OBJECT'");

            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[EventRelatedDocument] (
            [Id] [int] IDENTITY(1,1) NOT NULL,
            [RelatedDocumentId] [nvarchar](250) NOT NULL,
            [EventId] [nvarchar](50) NOT NULL,
            [RelatedDocumentIdPrefix] [nvarchar](250) NOT NULL,
            CONSTRAINT [PK_EventRelatedDocument] PRIMARY KEY CLUSTERED ([Id] ASC)
            )");

            // Rows are copied in half-open id ranges [@id, @id + 250000), and IDENTITY_INSERT
            // keeps the old ids. The prefix is the text before the first '-', so 'Projects-1'
            // gives 'Projects', and an id without '-' is copied whole. When the old table is
            // empty, min and max are NULL and the loop does not run.
            commandExecutor.ExecuteNonQuery(@"
            declare @step int = 250000;
            declare @id int = (select min(id) from EventRelatedDocument_Old);
            declare @maxid int = (select max(id) from EventRelatedDocument_Old);

            SET IDENTITY_INSERT [dbo].[EventRelatedDocument] ON
            while @id <= @maxid
            begin
                INSERT [dbo].[EventRelatedDocument] (id, RelatedDocumentId, EventId, RelatedDocumentIdPrefix)
                SELECT id, RelatedDocumentId, EventId, case when CHARINDEX('-', [RelatedDocumentId]) > 0 then SUBSTRING([RelatedDocumentId], 1, (CHARINDEX('-', [RelatedDocumentId])-1)) else [RelatedDocumentId] end
                FROM [dbo].[EventRelatedDocument_Old]
                WHERE id >= @id and id < @id + @step

                SET @id = @id + @step
            end");

            commandExecutor.ExecuteNonQuery("SET IDENTITY_INSERT [dbo].[EventRelatedDocument] OFF");

            commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[EventRelatedDocument_Old]");

            // The foreign key is recreated with ON DELETE CASCADE, so deleting an Event removes
            // its related-document rows.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[EventRelatedDocument]  WITH CHECK ADD CONSTRAINT [FK_EventRelatedDocument_EventId] FOREIGN KEY([EventId])
            REFERENCES [dbo].[Event] ([Id])
            ON DELETE CASCADE");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[EventRelatedDocument] CHECK CONSTRAINT [FK_EventRelatedDocument_EventId]");

            commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_EventRelatedDocument_RelatedDocumentId] ON [dbo].[EventRelatedDocument]
                ( [RelatedDocumentId] ASC )
            INCLUDE([EventId])");
        }
    }
}
