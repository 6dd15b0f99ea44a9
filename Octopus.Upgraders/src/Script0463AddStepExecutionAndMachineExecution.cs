/*
 * Adds StepExecution and MachineExecution levels between deployment executions and Calamari
 * executions. UpgradeSql first detaches CalamariExecution from DeploymentExecutions, adds the new
 * id columns with empty-string defaults, and creates the two tables. It then fills them from
 * existing data, one step per deployment execution and one machine execution per Calamari row.
 * Finally it indexes the links and ties CalamariExecution to MachineExecution; each insert reads
 * ids written by the step before it, so the order matters.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0463AddStepExecutionAndMachineExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_DeploymentExecutions_DeploymentExecutionId];
                ");
        // The index has to go before DeploymentExecutionId becomes nvarchar(max) below, since SQL
        // Server cannot keep a max-length column as an index key.
        commandExecutor.ExecuteNonQuery(@"
DROP INDEX [IX_CalamariExecution_DeploymentExecutionId] ON [Executions].[CalamariExecution];
                ");
        // Adding a NOT NULL column to a table that already has rows needs a default, so existing
        // rows receive N'' here.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[ScriptExecution] ADD [MachineExecutionId] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_MachineExecutionId DEFAULT N'';
                ");
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[ScriptExecution] ADD [StepExecutionId] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_StepExecutionId DEFAULT N'';
                ");
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[DeploymentExecutions] ADD [DeploymentTaskController] nvarchar(max) NOT NULL CONSTRAINT DF_DeploymentExecutions_DeploymentTaskController DEFAULT N'';
                ");
        // Any default constraint on DeploymentExecutionId is found by name and dropped first,
        // since it would block the ALTER COLUMN.
        commandExecutor.ExecuteNonQuery(@"
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'DeploymentExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [DeploymentExecutionId] nvarchar(max) NOT NULL;
                ");
        // Unlike the other new id columns this one is nvarchar(450), within SQL Server's 900-byte
        // index key limit, so it can be indexed and carry the foreign key added at the end.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[CalamariExecution] ADD [MachineExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_CalamariExecution_MachineExecutionId DEFAULT N'';
                ");
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[CalamariExecution] ADD [StepExecutionId] nvarchar(max) NOT NULL CONSTRAINT DF_CalamariExecution_StepExecutionId DEFAULT N'';
                ");
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[StepExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_StepExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_StepExecution_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]) ON DELETE CASCADE
);
                ");
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[MachineExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(max) NOT NULL,
    [StepExecutionId] nvarchar(450) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_MachineExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MachineExecution_StepExecution_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecution] ([Id]) ON DELETE CASCADE
);
                ");
        // NEWID() gives each deployment execution one step row with a fresh GUID as its Id; for
        // example, three deployment executions yield three step rows.
        commandExecutor.ExecuteNonQuery(@"
INSERT INTO [Executions].[StepExecution] (Id, DeploymentExecutionId, ServerTaskCorrelationId)
SELECT NEWID(), [Id], [ServerTaskCorrelationId] FROM [Executions].[DeploymentExecutions];
                ");
        // Replaces the N'' default with a distinct GUID for each Calamari row; the next insert
        // reuses it as the machine execution Id.
        commandExecutor.ExecuteNonQuery(@"
UPDATE [Executions].[CalamariExecution] SET [MachineExecutionId] = NEWID();
                ");
        // Joins on DeploymentExecutionId; since there is exactly one step row per deployment
        // execution, each matched Calamari row produces one machine row whose StepExecutionId is
        // that step.
        commandExecutor.ExecuteNonQuery(@"
INSERT INTO [Executions].[MachineExecution] (Id, DeploymentExecutionId, StepExecutionId, ServerTaskCorrelationId, MachineId)
SELECT [CE].[MachineExecutionId], [CE].[DeploymentExecutionId], [SE].[Id], [CE].[ServerTaskCorrelationId], [CE].[MachineId] 
FROM [Executions].[CalamariExecution] AS [CE] INNER JOIN [Executions].[StepExecution] AS [SE]
ON [CE].[DeploymentExecutionId] = [SE].[DeploymentExecutionId];
                ");
        // Sets each machine row's StepExecutionId to the step row of its deployment execution.
        commandExecutor.ExecuteNonQuery(@"
UPDATE [Executions].[MachineExecution]
SET [StepExecutionId] = [SE].[Id]
FROM [Executions].[MachineExecution] AS [ME] INNER JOIN [Executions].[StepExecution] AS [SE]
ON [ME].[DeploymentExecutionId] = [SE].[DeploymentExecutionId];
                ");
        // Each Calamari row is matched to the machine execution created from it, by the Id
        // assigned to the Calamari row before the insert.
        commandExecutor.ExecuteNonQuery(@"
UPDATE [Executions].[CalamariExecution]
SET [MachineExecutionId] = [ME].[Id]
FROM [Executions].[CalamariExecution] AS [CE] INNER JOIN [Executions].[MachineExecution] AS [ME]
ON [CE].[MachineExecutionId] = [ME].[Id];
                ");
        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_CalamariExecution_MachineExecutionId] ON [Executions].[CalamariExecution] ([MachineExecutionId]);
                ");
        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_MachineExecution_StepExecutionId] ON [Executions].[MachineExecution] ([StepExecutionId]);
                ");
        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_StepExecution_DeploymentExecutionId] ON [Executions].[StepExecution] ([DeploymentExecutionId]);
                ");
        // Added last, once every Calamari row holds a machine execution Id. With the cascades on
        // StepExecution and MachineExecution, deleting a deployment execution removes its steps,
        // their machine executions and those Calamari rows.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]) ON DELETE CASCADE;
                ");
    }
}
