/*
 * Cleans the EnvironmentIds array of each ScopedUserRole JSON document, keeping only entries that
 * contain non-whitespace text.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0326RemoveEmptyEnvironmentIdsFromScopedUserRoles : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "ScopedUserRole";
    protected override string? FilterTerm => "EnvironmentIds";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        var environmentIds = json["EnvironmentIds"].Values<string>();
        // For example, ["a", "", " "] becomes ["a"]. The array is rebuilt and replaces the
        // original.
        json["EnvironmentIds"] = JArray.FromObject(environmentIds.Where(id => !string.IsNullOrWhiteSpace(id)));
    }
}
