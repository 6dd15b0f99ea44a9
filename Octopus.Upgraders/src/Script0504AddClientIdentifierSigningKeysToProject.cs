/*
 * Adds two nullable varchar(1000) columns to Project for a primary and an expiring feature-toggle
 * client identifier signing key. Because they are nullable, existing rows need no default.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0504AddClientIdentifierSigningKeysToProject : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE dbo.Project ADD 
    [PrimaryFeatureToggleClientIdentifierSigningKey] varchar(1000) NULL,
    [ExpiringFeatureToggleClientIdentifierSigningKey] varchar(1000) NULL");
        }
    }
}
