/*
 * Stamps every User JSON document that lacks AccessTokensNotBefore or RefreshTokensNotBefore with
 * the time of the upgrade. Each property is handled by its own UPDATE, and users that already have
 * a value keep it.
 */
using System.Data.Common;
using DbUp.Engine.Output;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0323AddAccessAndRefreshTokensNotBeforeToUser : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // One timestamp is taken and used for both updates, so both properties get the same
            // value. The "O" round-trip format keeps the offset and fractional seconds.
            var now = DateTimeOffset.Now.ToString("O");
            // JSON_VALUE returns NULL when the property is absent, so rerunning the script leaves
            // already-stamped rows alone.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[User]
SET [JSON]=JSON_MODIFY([JSON], '$.AccessTokensNotBefore', @now)
WHERE JSON_VALUE([JSON], '$.AccessTokensNotBefore') is NULL", new Dictionary<string, object> { { "now", now } });
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[User]
SET [JSON]=JSON_MODIFY([JSON], '$.RefreshTokensNotBefore', @now)
WHERE JSON_VALUE([JSON], '$.RefreshTokensNotBefore') is NULL", new Dictionary<string, object> { { "now", now } });
        }
    }
}
