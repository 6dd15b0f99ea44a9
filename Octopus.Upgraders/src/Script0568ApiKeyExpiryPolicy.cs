using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Adds expiry policy configuration to the authentication settings document.
/// Sets default expiry to 180 days and max expiry to 366 days.
/// </summary>
public class Script0568ApiKeyExpiryPolicy : UpgradeScript
{
    /// <summary>
    /// There is no export set change; only the stored authentication document receives the new
    /// fields.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Only the row with Id 'authentication' is updated. If that row is missing, nothing is
    /// written. Existing values are overwritten with 180 and 366.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Add expiry policy fields to the authentication settings document
        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[Configuration]
SET [JSON] = JSON_MODIFY(
    JSON_MODIFY([JSON], '$.ApiKeyDefaultExpiryDays', 180),
    '$.ApiKeyMaxExpiryDays', 366
)
WHERE [Id] = 'authentication';");
    }
}
