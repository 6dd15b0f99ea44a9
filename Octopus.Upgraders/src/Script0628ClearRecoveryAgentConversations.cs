/*
 * Deletes every row of RecoveryAgentConversation. The schema and export sets stay as they are.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0628ClearRecoveryAgentConversations : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // TRUNCATE removes all rows at once rather than row by row, and it fails if a foreign
            // key references the table.
            commandExecutor.ExecuteNonQuery(
                @"TRUNCATE TABLE [dbo].[RecoveryAgentConversation]");
        }
    }
}
