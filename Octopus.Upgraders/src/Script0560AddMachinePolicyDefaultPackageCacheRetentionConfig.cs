/*
 * Sets MachinePackageCacheRetentionPolicy to an object with Strategy "Default" in each
 * MachinePolicy document the base upgrader supplies, replacing any value already stored under that
 * key.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0560AddMachinePolicyDefaultPackageCacheRetentionConfig : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "MachinePolicy";
        protected override string? FilterTerm => null;

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            json["MachinePackageCacheRetentionPolicy"] = new JObject
            {
                ["Strategy"] = "Default"
            };
        }
    }
}
