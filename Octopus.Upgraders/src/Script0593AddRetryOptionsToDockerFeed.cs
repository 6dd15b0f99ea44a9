/*
 * Adds retry settings to the JSON documents of container-registry feeds in the Feed table.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0593AddRetryOptionsToDockerFeed : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Feed";

    /// <summary>
    /// No filter term is supplied.
    /// </summary>
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        var feedType = json["FeedType"]?.ToString();
        // Other feed types, and documents with no FeedType, are left as they are.
        if (feedType is "Docker" or "GoogleContainerRegistry" or "AzureContainerRegistry")
        {
            // The JObject indexer returns C# null only for a missing property, so an existing
            // value, even an explicit JSON null, is kept.
            json["DownloadAttempts"] ??= 1;
            json["DownloadRetryBackoffSeconds"] ??= 0;
        }
    }
}
