/*
 * Replaces the MachineExecution table with a new CalamariExecution table that holds the same rows,
 * and points ExecutionTargetDetails at the new table. The steps run as separate commands in a
 * fixed order. First the old foreign key is dropped and its column renamed. Then the new table and
 * its indexes are created, and rows are copied with their Id values unchanged. After that the
 * foreign key is recreated against the new table, and only then is the old table dropped. The copy
 * must come before the new foreign key, or existing ExecutionTargetDetails rows would have no
 * matching CalamariExecution row. The drop must come last because the old foreign key referenced
 * MachineExecution.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// The INSERT and SELECT column lists are paired by position, so a column added to one list must be
/// added at the same place in the other.
/// </summary>
public class Script0453RenameMachineExecutionToCalamariExecution : UpgradeScript
{
    /// <summary>
    /// Export set documents are left untouched; only the SQL schema and data change.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No changes needed
    }

    /// <summary>
    /// Upgrades the database schema.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Removing constraint since the name of the PK is being updated
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[ExecutionTargetDetails] DROP CONSTRAINT [FK_ExecutionTargetDetails_MachineExecution_MachineExecutionId];
");

        // Updating column name in table
        commandExecutor.ExecuteNonQuery(@"
EXEC sp_rename N'[dbo].[ExecutionTargetDetails].[MachineExecutionId]', N'CalamariExecutionId', N'COLUMN';
");

        // Creating new CalamariExecution table
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[CalamariExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(450) NOT NULL,
    [MachineId] nvarchar(max) NOT NULL,
    [ServerTaskCorrelationId] nvarchar(max) NOT NULL,
    [CalamariExecutionParameters] nvarchar(max) NOT NULL,
    [HasCompleted] bit NOT NULL,
    [HasPassedPrecheck] bit NOT NULL,
    [RunningToolInstallation] bit NOT NULL,
    [RunningPackageCheckFragment] bit NOT NULL,
    [ToolInstallationAttempts] int NOT NULL,
    [ToolExecutionAttempts] int NOT NULL,
    [CurrentScriptExecutionId] nvarchar(450) NULL,
    [Error] int NOT NULL,
    [ToolFlavourIdsRequired] nvarchar(max) NOT NULL,
    [Platform] nvarchar(max) NULL,
    [BootstrapperScriptGeneratorName] nvarchar(max) NULL,
    [DataVersion] rowversion NOT NULL,
    CONSTRAINT [PK_CalamariExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_CalamariExecution_DeploymentExecution_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [dbo].[DeploymentExecution] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_CalamariExecution_ScriptExecution_CurrentScriptExecutionId] FOREIGN KEY ([CurrentScriptExecutionId]) REFERENCES [dbo].[ScriptExecution] ([Id])
);
");

        // Creating indexes
        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_CalamariExecution_CurrentScriptExecutionId] ON [dbo].[CalamariExecution] ([CurrentScriptExecutionId]);
");

        // Indexes the column behind the cascading foreign key to DeploymentExecution. The copy
        // that follows leaves out DataVersion, because SQL Server generates rowversion values
        // itself and rejects explicit ones.
        commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_CalamariExecution_DeploymentExecutionId] ON [dbo].[CalamariExecution] ([DeploymentExecutionId]);
");

        // Copying data from MachineExecution to CalamariExecution
        commandExecutor.ExecuteNonQuery(@"
INSERT INTO [dbo].[CalamariExecution]
           ([Id]
           ,[DeploymentExecutionId]
           ,[MachineId]
           ,[ServerTaskCorrelationId]
           ,[CalamariExecutionParameters]
           ,[HasCompleted]
           ,[HasPassedPrecheck]
           ,[CurrentScriptExecutionId]
           ,[BootstrapperScriptGeneratorName]
           ,[Error]
           ,[Platform]
           ,[RunningPackageCheckFragment]
           ,[RunningToolInstallation]
           ,[ToolFlavourIdsRequired]
           ,[ToolInstallationAttempts]
           ,[ToolExecutionAttempts])     
SELECT [Id]
      ,[DeploymentExecutionId]
      ,[MachineId]
      ,[ServerTaskCorrelationId]
      ,[CalamariExecutionParameters]
      ,[HasCompleted]
      ,[HasPassedPrecheck]
      ,[CurrentScriptExecutionId]
      ,[BootstrapperScriptGeneratorName]
      ,[Error]
      ,[Platform]
      ,[RunningPackageCheckFragment]
      ,[RunningToolInstallation]
      ,[ToolFlavourIdsRequired]
      ,[ToolInstallationAttempts]
      ,[ToolExecutionAttempts]
  FROM [dbo].[MachineExecution]
");

        // Recreating foreign key constraint in table with new PK
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[ExecutionTargetDetails] ADD CONSTRAINT [FK_ExecutionTargetDetails_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [dbo].[CalamariExecution] ([Id]) ON DELETE CASCADE;
");

        // Dropping old table
        commandExecutor.ExecuteNonQuery(@"
DROP TABLE [dbo].[MachineExecution];
");
    }
}
