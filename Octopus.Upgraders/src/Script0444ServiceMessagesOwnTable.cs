/*
 * Moves the service messages stored as JSON on ScriptExecution into two relational tables.
 * ServiceMessage is created before ServiceMessageProperty because the second table's foreign key
 * points at the first, and each foreign key column then gets an index. A cursor batch copies every
 * message and its properties into the new tables. The ServiceMessages column is dropped only after
 * that copy, so the data is read before it is removed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0444ServiceMessagesOwnTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ServiceMessage] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [ScriptExecutionId] nvarchar(450) NULL,
    CONSTRAINT [PK_ServiceMessage] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ServiceMessage_ScriptExecution_ScriptExecutionId] FOREIGN KEY ([ScriptExecutionId]) REFERENCES [dbo].[ScriptExecution] ([Id])
);
");

commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ServiceMessageProperty] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [Value] nvarchar(max) NOT NULL,
    [ServiceMessageId] uniqueidentifier NULL,
    CONSTRAINT [PK_ServiceMessageProperty] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ServiceMessageProperty_ServiceMessage_ServiceMessageId] FOREIGN KEY ([ServiceMessageId]) REFERENCES [dbo].[ServiceMessage] ([Id])
);
");

commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_ServiceMessage_ScriptExecutionId] ON [dbo].[ServiceMessage] ([ScriptExecutionId]);
");

commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_ServiceMessageProperty_ServiceMessageId] ON [dbo].[ServiceMessageProperty] ([ServiceMessageId]);
");

// Three nested cursors walk the data: each ScriptExecution row, each element of its JSON array,
// and each key/value pair of that element's Properties object. @ServiceMessageId holds each
// message's NEWID so its property rows can reference it. Inner cursors are closed and deallocated
// before the next outer fetch, because declaring a cursor name that still exists fails. OPENJSON
// returns no rows for NULL, so nothing is inserted for a missing array or Properties object.
// Example: two messages, the first with properties a and b, give two ServiceMessage rows and two
// property rows.
commandExecutor.ExecuteNonQuery(@"
SET NOCOUNT ON;

DECLARE @ScriptExecutionId nvarchar(450);
DECLARE @ServiceMessages NVARCHAR(MAX);
DECLARE @ServiceMessageName NVARCHAR(MAX);
DECLARE @ServiceMessageProperties NVARCHAR(MAX);
DECLARE @ServiceMessageId UNIQUEIDENTIFIER;
DECLARE @PropertyName NVARCHAR(MAX);
DECLARE @PropertyValue NVARCHAR(MAX);

DECLARE ScriptExecutionCursor CURSOR FOR
SELECT Id, ServiceMessages
FROM dbo.ScriptExecution

OPEN ScriptExecutionCursor

FETCH NEXT FROM ScriptExecutionCursor INTO @ScriptExecutionId, @ServiceMessages

WHILE @@FETCH_STATUS = 0
BEGIN    
	
    DECLARE ServiceMessageCursor CURSOR FOR
    SELECT 
		JSON_VALUE([value],'$.Name'), 
		JSON_QUERY([value],'$.""Properties""')
	FROM OPENJSON(@ServiceMessages,'$')

    OPEN ServiceMessageCursor
    FETCH NEXT FROM ServiceMessageCursor INTO @ServiceMessageName, @ServiceMessageProperties

    WHILE @@FETCH_STATUS = 0
    BEGIN

		set @ServiceMessageId = NEWID();

		INSERT INTO [dbo].[ServiceMessage]
           ([Id]
           ,[Name]
           ,[ScriptExecutionId])
		 VALUES
			   (@ServiceMessageId
			   ,@ServiceMessageName
			   ,@ScriptExecutionId)

		DECLARE PropertyCursor CURSOR FOR
		SELECT 
			[key], 
			[value]
		FROM OPENJSON(@ServiceMessageProperties)

		OPEN PropertyCursor
		FETCH NEXT FROM PropertyCursor INTO @PropertyName, @PropertyValue

		WHILE @@FETCH_STATUS = 0
		BEGIN
			INSERT INTO [dbo].[ServiceMessageProperty]
				   ([Id]
				   ,[Name]
				   ,[Value]
				   ,[ServiceMessageId])
			 VALUES
				   (newid()
				   ,@PropertyName
				   ,@PropertyValue
				   ,@ServiceMessageId)
				   					 
			FETCH NEXT FROM PropertyCursor INTO @PropertyName, @PropertyValue
			END

		CLOSE PropertyCursor
		DEALLOCATE PropertyCursor


		FETCH NEXT FROM ServiceMessageCursor INTO @ServiceMessageName, @ServiceMessageProperties
        END

    CLOSE ServiceMessageCursor
    DEALLOCATE ServiceMessageCursor
        
    FETCH NEXT FROM ScriptExecutionCursor INTO @ScriptExecutionId, @ServiceMessages
END
CLOSE ScriptExecutionCursor;
DEALLOCATE ScriptExecutionCursor;
");

// SQL Server won't drop a column that still has a default constraint, so the constraint is looked
// up by column name in the catalog and dropped through dynamic SQL, since its name isn't known in
// advance. When no constraint exists, @var0 stays NULL and only the column is dropped.
commandExecutor.ExecuteNonQuery(@"
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[dbo].[ScriptExecution]') AND [c].[name] = N'ServiceMessages');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [dbo].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [dbo].[ScriptExecution] DROP COLUMN [ServiceMessages];
");
        }
    }
}
