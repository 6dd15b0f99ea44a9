/*
 * Adds a non-nullable TransientErrorDetected flag to Executions.ActionExecution, defaulting to
 * false.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0500AddingTransientErrorDetection : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The named default fills existing rows with 0, so the NOT NULL column can be added to a
        // populated table. Later inserts that omit the column also get 0.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] ADD [TransientErrorDetected] bit NOT NULL CONSTRAINT DF_ActionExecution_TransientErrorDetected DEFAULT CAST(0 AS bit);
            """
        );
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
