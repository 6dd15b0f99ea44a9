/*
 * Widens dbo.MessageBusCursor.ConsumerGroupId to nvarchar(1000), on the SQL side only.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0362ExtendMessageBusCursorConsumerGroupId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing
        }

        /// <summary>
        /// NOT NULL is stated again because ALTER COLUMN otherwise applies the session's default
        /// nullability instead of keeping the column's current setting.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
            => commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[MessageBusCursor] ALTER COLUMN [ConsumerGroupId] NVARCHAR(1000) NOT NULL");
    }
}
