/*
 * Moves the ExecutionTargetDetails JSON column of MachineExecution into its own
 * ExecutionTargetDetails table, keyed one-to-one by MachineExecutionId with cascading delete. The
 * table is created first, then filled with one row per MachineExecution from the JSON properties,
 * and only then is the source column dropped.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0443ExecutionTargetDetailsOwnTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ExecutionTargetDetails] (
    [MachineExecutionId] nvarchar(450) NOT NULL,
    [OperatingSystemMajorVersion] int NULL,
    [OperatingSystemMinorVersion] int NULL,
    [OperatingSystemName] nvarchar(max) NULL,
    [Architecture] nvarchar(max) NULL,
    [SupportsSetSid] bit NOT NULL,
    [BootstrapperName] nvarchar(max) NULL,
    CONSTRAINT [PK_ExecutionTargetDetails] PRIMARY KEY ([MachineExecutionId]),
    CONSTRAINT [FK_ExecutionTargetDetails_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [dbo].[MachineExecution] ([Id]) ON DELETE CASCADE
);
");

            // JSON_VALUE returns text, which is converted on insert into the int and bit columns;
            // properties missing from the JSON give NULL.
            commandExecutor.ExecuteNonQuery(@"
INSERT INTO [dbo].[ExecutionTargetDetails]
	([MachineExecutionId]
	,[OperatingSystemMajorVersion]
	,[OperatingSystemMinorVersion]
	,[OperatingSystemName]
	,[Architecture]
	,[SupportsSetSid]
	,[BootstrapperName])
select 
	[Id] as [MachineExecutionId],
	JSON_VALUE(ExecutionTargetDetails, '$.OperatingSystemMajorVersion') as [OperatingSystemMajorVersion],
	JSON_VALUE(ExecutionTargetDetails, '$.OperatingSystemMinorVersion') as [OperatingSystemMinorVersion],
	JSON_VALUE(ExecutionTargetDetails, '$.OperatingSystemName') as [OperatingSystemName],
	JSON_VALUE(ExecutionTargetDetails, '$.Architecture') as [Architecture],
	JSON_VALUE(ExecutionTargetDetails, '$.SupportsSetSid') as [SupportsSetSid],
	JSON_VALUE(ExecutionTargetDetails, '$.BootstrapperName') as [BootstrapperName]
from [dbo].[MachineExecution]
");

            // A column with a default constraint cannot be dropped, so the constraint's name is
            // looked up in sys.default_constraints and dropped through dynamic SQL, since the name
            // is known only at run time. When no default exists, @var0 stays NULL and only the
            // DROP COLUMN runs.
            commandExecutor.ExecuteNonQuery(@"
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[dbo].[MachineExecution]') AND [c].[name] = N'ExecutionTargetDetails');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [dbo].[MachineExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [dbo].[MachineExecution] DROP COLUMN [ExecutionTargetDetails];
");

        }
    }
}
