/*
 * Adds a HasStarted flag to MachineExecution and marks every existing row as started.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0506AddingHasStartedToMachineExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The default of 0 lets this NOT NULL column be added to existing rows, and it also
        // applies to later inserts that omit the column.
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [Executions].[MachineExecution] ADD [HasStarted] bit NOT NULL CONSTRAINT DF_MachineExecution_HasStarted DEFAULT CAST(0 AS bit);
                                        """);
        
        // Runs after the column exists and sets every row present at upgrade time to 1, while rows
        // inserted later get the default 0.
        commandExecutor.ExecuteNonQuery("""
                                        UPDATE [Executions].[MachineExecution]
                                        SET HasStarted = 1;
                                        """);
    }
}
