/*
 * Adds a required integer MinimumApproversRequired to ApprovalPolicy. Existing policies, and any
 * insert that omits the value, get 2 from the named default.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0629AddMinimumApproversToApprovalPolicies : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Without the default, adding a NOT NULL column to a table that has rows would fail.
            commandExecutor.ExecuteNonQuery(
                "ALTER TABLE [dbo].[ApprovalPolicy] ADD MinimumApproversRequired INT NOT NULL CONSTRAINT [DF_ApprovalPolicy_MinimumApproversRequired] DEFAULT 2;");
        }
    }
}
