/*
 * Adds a ROWVERSION column, DataVersion, which the database maintains itself, to every
 * Subscription row and indexes it; export sets are left unchanged because their upgrade method
 * does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0272AddDataVersionToSubscriptions : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.[Subscription]
ADD [DataVersion] ROWVERSION NOT NULL

CREATE NONCLUSTERED INDEX IX_Subscription_DataVersion ON dbo.[Subscription] ([DataVersion])");
        }
    }
}
