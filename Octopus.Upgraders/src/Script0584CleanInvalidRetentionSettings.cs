/*
 * Goes through every Lifecycle document and changes any release or tentacle retention policy of
 * type Count with QuantityToKeep 0 into type Default. This is applied to the lifecycle's top-level
 * policies and to those in each of its phases. The two policy helpers differ only in the property
 * they read.
 */
using System;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0584CleanInvalidRetentionSettings : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "Lifecycle";
        protected override string FilterTerm => null;

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            UpdateReleaseRetentionPolicy(json);
            UpdateTentacleRetentionPolicy(json);
            
            // A lifecycle without a Phases array is finished once its top-level policies are
            // handled.
            var phases = json["Phases"]?.Value<JArray>();
            if (phases == null)
                return;
            
            foreach (var phase in phases)
            {
                UpdateReleaseRetentionPolicy(phase);
                UpdateTentacleRetentionPolicy(phase);
            }
        }

        static void UpdateReleaseRetentionPolicy(JToken policy)
        {
            var releasePolicy = policy["ReleaseRetentionPolicy"]?.Value<JObject>();
            if (releasePolicy == null)
                return;
            var type = releasePolicy["Type"]?.Value<string>();
            var count = releasePolicy["QuantityToKeep"]?.Value<int>();
            // Only this exact pair is changed. For example, {"Type":"Count","QuantityToKeep":0}
            // becomes Type Default with QuantityToKeep left as it is. A missing QuantityToKeep
            // yields null and the policy is not changed.
            if (type == "Count" && count == 0)
            {
                releasePolicy["Type"] = "Default";
            }
        }

        static void UpdateTentacleRetentionPolicy(JToken policy)
        {
            var tentaclePolicy = policy["TentacleRetentionPolicy"]?.Value<JObject>();
            if (tentaclePolicy == null)
                return;
            var type = tentaclePolicy["Type"]?.Value<string>();
            var count = tentaclePolicy["QuantityToKeep"]?.Value<int>();
            if (type == "Count" && count == 0)
            {
                tentaclePolicy["Type"] = "Default";
            }
        }
    }
}
