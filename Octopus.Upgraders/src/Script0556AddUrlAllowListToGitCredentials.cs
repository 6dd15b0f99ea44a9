/*
 * Adds EnforceHttps = false and a disabled UrlAllowListSettings object with an empty list to
 * GitCredential JSON documents.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0556AddUrlAllowListToGitCredentials : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "GitCredential";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Indexer assignment overwrites existing values, so a document that already had these
        // properties ends with the same defaults.
        json["EnforceHttps"] = false;
        json["UrlAllowListSettings"] = new JObject
        {
            ["Enabled"] = false,
            ["UrlAllowList"] = new JArray()
        };
    }
}
