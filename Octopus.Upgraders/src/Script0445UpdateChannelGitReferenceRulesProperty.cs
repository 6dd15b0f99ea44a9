/*
 * Sets the GitReferenceRules property to an empty array on the Channel JSON documents that the
 * base upgrader passes in.
 */
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0445UpdateChannelGitReferenceRulesProperty: SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "Channel";
        protected override string? FilterTerm => "GitReferenceRules";

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            // Any value already present is replaced, not merged.
            json["GitReferenceRules"] = new JArray();
        }
    }
}
