/*
 * Renames a feature flag in the Configuration table's JSON. Only the document with Id "features"
 * is changed. If that document has IsDynamicInfrastructureEnabled, the value is moved to
 * IsCloudTargetDiscoveryEnabled.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0321RenameDynamicInfrastructureFeatureFlag : SimpleJsonColumnUpgraderScript
{
    private const string FeaturesConfigurationId = "features";
    private const string IsDynamicInfrastructureEnabledKey = "IsDynamicInfrastructureEnabled";

    protected override string TableName => "Configuration";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        if (documentId == FeaturesConfigurationId && json.ContainsKey(IsDynamicInfrastructureEnabledKey))
        {
            // The copy must happen before the removal, or the value is lost. Any existing
            // IsCloudTargetDiscoveryEnabled is overwritten.
            json["IsCloudTargetDiscoveryEnabled"] = json[IsDynamicInfrastructureEnabledKey];
            json.Remove(IsDynamicInfrastructureEnabledKey);
        }
    }
}
