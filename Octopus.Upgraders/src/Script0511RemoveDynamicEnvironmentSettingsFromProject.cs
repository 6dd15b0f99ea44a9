/*
 * Removes the DynamicEnvironmentSettings property from each Project document's JSON.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0511RemoveDynamicEnvironmentSettingsFromProject : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Project";
    protected override string? FilterTerm => null;

    /// <summary>
    /// JObject.Remove just returns false when the property is absent, leaving such documents
    /// unchanged.
    /// </summary>
    protected override void UpgradeDocument(JObject json, string documentId) =>
        json.Remove("DynamicEnvironmentSettings");
}
