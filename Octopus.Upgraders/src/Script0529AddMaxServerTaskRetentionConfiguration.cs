/*
 * Sets MaxNumberToKeep to 20,000 in the servertaskretention document of the Configuration table,
 * using the JSON column upgrader base, and leaves every other document unchanged.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0529AddMaxServerTaskRetentionConfiguration : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "Configuration";
        protected override string? FilterTerm => null;

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            // FilterTerm is null, so every Configuration document reaches this method and this Id
            // check does the selecting.
            if (documentId != "servertaskretention") return;

            json["MaxNumberToKeep"] = 20_000;
        }
    }
}
