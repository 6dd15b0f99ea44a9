/*
 * Strips the IsPrivateSpaceEnabled key from the Configuration document named "Features
 * Configuration". Documents with any other name, or without the key, are left as they are.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0330RemoveUnusedPrivateSpaceFeatureFlag : SimpleJsonColumnUpgraderScript
    {
        const string PrivateSpaceFeatureFlagKey = "IsPrivateSpaceEnabled";
        const string FeaturesConfigurationName = "Features Configuration";

        protected override string TableName => "Configuration";
        protected override string FilterTerm => null!;

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            var name = json.Value<string>("Name");

            // Both conditions must hold; a document with no Name gives null, which never matches.
            if (name == FeaturesConfigurationName && json.ContainsKey(PrivateSpaceFeatureFlagKey))
            {
                json.Remove(PrivateSpaceFeatureFlagKey);
            }
        }
    }
}
