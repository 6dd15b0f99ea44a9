/*
 * Adds a StateOrder column to ServerTask and fills it from State, so tasks can be sorted by state
 * group.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0407AddStateOrderToServerTask : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Adding a NOT NULL column with a default fills existing rows with 9 and gives 9 to
            // later inserts that omit StateOrder. The UPDATE is sent as a separate command so the
            // new column already exists when that statement is compiled.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ServerTask] ADD [StateOrder] INT NOT NULL CONSTRAINT DF_ServerTask_StateOrder DEFAULT (9)");

            // Running states map to 10, waiting states to 20 and finished states to 30. Any other
            // state, including null, gets 90.
            commandExecutor.ExecuteNonQuery(@"
                UPDATE [dbo].[ServerTask] 
                SET [StateOrder] = CASE [State]
                      WHEN 'Executing' THEN 10
                      WHEN 'Cancelling' THEN 10
                      WHEN 'New' THEN 20
                      WHEN 'Queued' THEN 20
                      WHEN 'Failed' THEN 30
                      WHEN 'Canceled' THEN 30
                      WHEN 'TimedOut' THEN 30
                      WHEN 'Success' THEN 30
                      ELSE 90
                    END
            ");
        }
    }
}
