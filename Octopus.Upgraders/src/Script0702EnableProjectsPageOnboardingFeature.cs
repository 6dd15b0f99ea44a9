using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    ///     In Octopus Server 2026.2, the Projects page onboarding has been enabled by default. We always want to enable this for existing customers, by migrating their feature flag.
    /// </summary>
    internal class Script0702EnableProjectsPageOnboardingFeature : SimpleJsonColumnUpgraderScript
    {
        /// <summary>
        /// Only the row with this Id is changed; every other Configuration row passes through
        /// untouched.
        /// </summary>
        const string FeaturesConfigurationId = "features";
        protected override string TableName => "Configuration";
        /// <summary>
        /// A null filter hands every row of the table to UpgradeDocument.
        /// </summary>
        protected override string? FilterTerm => null;

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            if (documentId == FeaturesConfigurationId)
            {
                // Setting the flag true overwrites whatever value the document held before.
                json["IsProjectsPageOnboardingEnabled"] = true;
            }
        }
    }
}
