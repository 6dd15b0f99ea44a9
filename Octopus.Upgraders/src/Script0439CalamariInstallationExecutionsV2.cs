/*
 * Empties MachineExecution, ScriptExecution and DeploymentExecution, then adds nine columns to
 * MachineExecution, each in its own command. Existing rows are discarded, not migrated.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0439CalamariInstallationExecutionsV2 : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Every row is deleted before the ALTERs, so nothing has to be backfilled into the new
        // columns.
        commandExecutor.ExecuteNonQuery("delete from dbo.MachineExecution");
        commandExecutor.ExecuteNonQuery("delete from dbo.ScriptExecution");
        commandExecutor.ExecuteNonQuery("delete from dbo.DeploymentExecution");

        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [BootstrapperScriptGeneratorName] nvarchar(max) NULL;
");
        // Each NOT NULL column here and below carries a named default of 0, false or an empty
        // string. Inserts that omit the column get that value. BootstrapperScriptGeneratorName,
        // ExecutionTargetDetails and Platform are the nullable ones.
        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [Error] int NOT NULL CONSTRAINT DF_MachineExecution_Error DEFAULT 0;
");
        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [ExecutionTargetDetails] nvarchar(max) NULL;
");
        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [Platform] nvarchar(max) NULL;
");
        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [RunningPackageCheckFragment] bit NOT NULL CONSTRAINT DF_MachineExecution_RunningPackageCheckFragment DEFAULT CAST(0 AS bit);
");
        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [RunningToolInstallation] bit NOT NULL CONSTRAINT DF_MachineExecution_RunningToolInstallation DEFAULT CAST(0 AS bit);
");
        // ToolFlavourIdsRequired defaults to an empty string, not NULL, so readers always get a
        // string.
        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [ToolFlavourIdsRequired] nvarchar(max) NOT NULL CONSTRAINT DF_MachineExecution_ToolFlavourIdsRequired DEFAULT N'';
");
        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [ToolInstallationAttempts] int NOT NULL CONSTRAINT DF_MachineExecution_ToolInstallationAttempts DEFAULT 0;
");
        commandExecutor.ExecuteNonQuery(@"

ALTER TABLE [dbo].[MachineExecution] ADD [ToolExecutionAttempts] int NOT NULL CONSTRAINT DF_MachineExecution_ToolExecutionAttempts DEFAULT 0;
");
    }
}
