/*
 * Adds a nonclustered index on ServerTask over Name, State, ConcurrencyTag and DurationSeconds in
 * the SQL upgrade; the export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0464ServerTaskIndexForDurationCalculation : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Column order matters: a seek can use a leading prefix such as Name, or Name plus
            // State.
            commandExecutor.ExecuteNonQuery($@"CREATE NONCLUSTERED INDEX [IX_ServerTask_Name_State_ConcurrencyTag_DurationSeconds] ON [dbo].[ServerTask] ([Name], [State], [ConcurrencyTag], [DurationSeconds])");
        }
    }
}
