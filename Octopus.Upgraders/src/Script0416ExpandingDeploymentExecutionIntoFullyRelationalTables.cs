/*
 * Replaces the DeploymentExecution table with three relational tables: a new DeploymentExecution,
 * ScriptExecution and MachineExecution. The old table is dropped without copying its rows, so
 * their data is not kept. MachineExecution has foreign keys to both other tables, so it must be
 * created after them, and its indexes after it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;


namespace Octopus.Upgraders.UpgradeScripts;

public class Script0416ExpandingDeploymentExecutionIntoFullyRelationalTables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // DROP TABLE fails when the table is absent, so this depends on DeploymentExecution
        // already existing, as created by the rename in Script0413.
        commandExecutor.ExecuteNonQuery("drop table dbo.DeploymentExecution");
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE dbo.[DeploymentExecution] (
    [Id] nvarchar(450) NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [Created] datetimeoffset NOT NULL,
    [ServerTaskId] nvarchar(max) NOT NULL,
    [SpaceId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [HasCompleted] bit NOT NULL,
    [IsCancelled] bit NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_DeploymentExecution] PRIMARY KEY ([Id])
)");

        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE dbo.[ScriptExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(max) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [LastLogLine] bigint NOT NULL,
    [StatusCheckIteration] int NOT NULL,
    [IsSuccess] bit NOT NULL,
    [IsComplete] bit NOT NULL,
    [ServiceMessages] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_ScriptExecution] PRIMARY KEY ([Id])
)");

        // Deleting a DeploymentExecution row cascades to its MachineExecution rows. The nullable
        // CurrentScriptExecutionId has no cascade, so a ScriptExecution that a machine still
        // references cannot be deleted.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE dbo.[MachineExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [CalamariExecutionParameters] nvarchar(max) NOT NULL,
    [HasCompleted] bit NOT NULL,
    [HasSucceeded] bit NOT NULL,
    [HasPassedPrecheck] bit NOT NULL,
    [CurrentScriptExecutionId] nvarchar(450) NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_MachineExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MachineExecution_DeploymentExecution_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES dbo.[DeploymentExecution] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_MachineExecution_ScriptExecution_CurrentScriptExecutionId] FOREIGN KEY ([CurrentScriptExecutionId]) REFERENCES dbo.[ScriptExecution] ([Id])
)");
        // SQL Server does not index foreign key columns on its own, so these indexes serve lookups
        // and cascade deletes through the two key columns.
        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_MachineExecution_CurrentScriptExecutionId] ON dbo.[MachineExecution] ([CurrentScriptExecutionId]);
");
        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_MachineExecution_DeploymentExecutionId] ON dbo.[MachineExecution] ([DeploymentExecutionId]);
");
    }
}
