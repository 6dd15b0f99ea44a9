/*
 * Grants TelemetryView to UserRole documents whose JSON mentions "System manager", unless they
 * already have it.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0310AddTelemetryViewPermissionToSystemManagerRole : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "UserRole";

    protected override string FilterTerm => "System manager";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Roles that already hold TelemetryView are skipped, so a rerun never adds a duplicate.
        if (!json["GrantedSystemPermissions"].Values<string>().Contains("TelemetryView"))
        {
            // Builds a new array from the existing permissions plus TelemetryView. For example,
            // [A] becomes [A, TelemetryView].
            json["GrantedSystemPermissions"] = new JArray(json["GrantedSystemPermissions"].Values<string>())
            {
                "TelemetryView"
            };
        }
    }
}
