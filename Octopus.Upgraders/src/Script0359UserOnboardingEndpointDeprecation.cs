/*
 * Sets UserOnboardingLegacyMode to true in the JSON of the Configuration document whose id is
 * "deprecations"; every other document passed in is left unchanged.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0359UserOnboardingEndpointDeprecation : SimpleJsonColumnUpgraderScript
    {
        const string ConfigurationId = "deprecations";
        protected override string TableName => "Configuration";

        protected override string? FilterTerm => null;

        protected override void UpgradeDocument(JObject json, string? documentId)
        {
            if (documentId == ConfigurationId)
            {
                // JObject.Add throws if the document already has this property.
                json.Add("UserOnboardingLegacyMode", true);
            }
        }
    }
}
