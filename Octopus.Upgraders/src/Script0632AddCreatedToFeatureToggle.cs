/*
 * Adds a required Created timestamp to both feature toggle tables, leaving export sets unchanged.
 * Each table goes through the same three steps: add the column as nullable, backfill a fixed
 * timestamp, then tighten it to NOT NULL.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0632AddCreatedToFeatureToggle : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Adding the column as NULL first lets the ALTER succeed on a populated table. The final
        // ALTER to NOT NULL would fail if any row were still NULL, which the UPDATE rules out.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[FeatureToggle] ADD [Created] DATETIMEOFFSET(7) NULL");
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[FeatureToggle] SET [Created] = '2025-12-01' WHERE [Created] IS NULL");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[FeatureToggle] ALTER COLUMN [Created] DATETIMEOFFSET(7) NOT NULL");

        // The environment table repeats the same add, backfill and tighten order, for the same
        // reason.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[FeatureToggleEnvironment] ADD [Created] DATETIMEOFFSET(7) NULL");
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[FeatureToggleEnvironment] SET [Created] = '2025-12-01' WHERE [Created] IS NULL");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[FeatureToggleEnvironment] ALTER COLUMN [Created] DATETIMEOFFSET(7) NOT NULL");
    }
}
