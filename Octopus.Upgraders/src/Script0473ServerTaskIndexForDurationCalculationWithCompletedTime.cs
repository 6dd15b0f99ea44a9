/*
 * Rebuilds an index on ServerTask with the same name and key columns, adding CompletedTime as an
 * included column so that queries using these keys can read it from the index; export sets are not
 * changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0473ServerTaskIndexForDurationCalculationWithCompletedTime : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The index is dropped first because CREATE INDEX without DROP_EXISTING fails when an
            // index with the same name already exists.
            commandExecutor.ExecuteNonQuery(@"DROP INDEX [IX_ServerTask_Name_State_ConcurrencyTag_DurationSeconds] ON [dbo].[ServerTask]");
            commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_ServerTask_Name_State_ConcurrencyTag_DurationSeconds] ON [dbo].[ServerTask] ([Name], [State], [ConcurrencyTag], [DurationSeconds]) INCLUDE ([CompletedTime])");
        }
    }
}
