/*
 * Adds a nullable RegistrationId column to FeatureTogglePublishingSigningKey.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0498AddRegistrationIdToFeatureTogglePublishingSigningKeyTable : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // No default is given, so every existing row reads NULL until something writes a value.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[FeatureTogglePublishingSigningKey] ADD [RegistrationId] nvarchar(50) NULL;");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
