/*
 * Rewrites the authentication configuration document so that every installation gets the same
 * session limits and has remember-me switched on, whatever values were stored before.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0319AddSessionTimeoutsToAuthConfig : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        var json = commandExecutor.ExecuteScalar<string>(
            "SELECT JSON FROM [dbo].[Configuration] WHERE [Id] = 'authentication'");

        // If there is no authentication row, or its JSON is empty or whitespace, nothing is
        // changed.
        if (string.IsNullOrWhiteSpace(json))
            return;

        // The values below work out to 1,200 seconds and 1,728,000 seconds. RememberMeEnabled is
        // written as the string "True" from bool.TrueString. Every other property in the document
        // is kept as it was.
        var obj = JObject.Parse(json);

        // Set session lifetime to 20 minutes
        obj["SessionTimeoutInSeconds"] = 20 * 60;
        // Set session maximum duration to 20 days
        obj["MaximumSessionDurationInSeconds"] = 20 * 24 * 60 * 60;
        // Ensure remember me is enabled for all installations
        obj["RememberMeEnabled"] = bool.TrueString;

        // The document is written back in compact form, without indentation, to the same
        // 'authentication' row it was read from.
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[Configuration] SET JSON=@JSON WHERE Id=@Id",
            new Dictionary<string, object>
            {
                {
                    "Id", "authentication"
                },
                {
                    "JSON", obj.ToString(Newtonsoft.Json.Formatting.None)
                }
            });
    }
}
