/*
 * Fills NULL EnvironmentIds, TenantIds and TenantTags values in Certificate with the string '||',
 * then makes all three columns NOT NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0457MakeCertificateScopesNonNull : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each column gets its own update, and COALESCE leaves non-NULL values unchanged.
        commandExecutor.ExecuteNonQuery("PRINT 'Normalization - Certificate: Populating NULL EnvironmentIds default value'" + @"
UPDATE [dbo].[Certificate] SET [EnvironmentIds] = COALESCE([EnvironmentIds], '||');"
        );

        commandExecutor.ExecuteNonQuery("PRINT 'Normalization - Certificate: Populating NULL TenantIds default value'" + @"
UPDATE [dbo].[Certificate] SET [TenantIds] = COALESCE([TenantIds], '||');"
        );

        commandExecutor.ExecuteNonQuery("PRINT 'Normalization - Certificate: Populating NULL TenantTags default value'" + @"
UPDATE [dbo].[Certificate] SET [TenantTags] = COALESCE([TenantTags], '||');"
        );

        // All three ALTERs run in one batch after the updates, since any NULL left behind would
        // make them fail.
        commandExecutor.ExecuteNonQuery("PRINT 'Normalization - Certificate: Setting Scopes to NOT NULL'" + @"
ALTER TABLE [dbo].[Certificate] ALTER COLUMN [EnvironmentIds] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[Certificate] ALTER COLUMN [TenantIds] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[Certificate] ALTER COLUMN [TenantTags] NVARCHAR(MAX) NOT NULL;"
        );
    }
}
