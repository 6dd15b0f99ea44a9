/*
 * Rewrites each DeploymentProcess JSON document so that every process template usage has its
 * VersionMask moved into a nested UpgradeConstraint object. For example, a usage with VersionMask
 * "1.*" ends up with UpgradeConstraint holding VersionMask "1.*".
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    class Script0575MigrateDeploymentProcessTemplateUsageVersionMask : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "DeploymentProcess";
        protected override string? FilterTerm => null;

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            // A document with no ProcessTemplateUsages array, or with a non-array value there, is
            // left unchanged. Entries that are not objects are skipped.
            var usages = json["ProcessTemplateUsages"] as JArray;
            if (usages == null) return;

            foreach (var usage in usages.OfType<JObject>())
            {
                if (usage["VersionMask"] != null)
                {
                    // The old key is removed so the mask is not kept in two places. Any
                    // UpgradeConstraint already on the usage is replaced, not merged.
                    var mask = usage["VersionMask"]!.Value<string>();
                    usage.Remove("VersionMask");
                    var container = new JObject { { "VersionMask", mask! } };
                    usage["UpgradeConstraint"] = container;
                }
            }
        }
    }
}
