/*
 * Encrypts the LeaserApiKey value stored in the dynamic worker pool document of the Configuration
 * table, using the injected encryption service.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0460EncryptDynamicWorkerPoolConfigurationApiKey : SimpleJsonColumnUpgraderScript
{
    const string DynamicWorkerPoolConfigurationId = "dynamicworkerpool";

    readonly IUpgradeScriptEncryption encryption;

    public Script0460EncryptDynamicWorkerPoolConfigurationApiKey(IUpgradeScriptEncryption encryption)
    {
        this.encryption = encryption;
    }

    protected override string TableName { get; } = "Configuration";
    protected override string? FilterTerm { get; } = null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Only the document with id dynamicworkerpool is changed; any other id returns at once.
        if (documentId != DynamicWorkerPoolConfigurationId) return;

        var leaserApiKeyToken = json["LeaserApiKey"];
        var rawLeaserApiKey = (string?)leaserApiKeyToken;
        // A missing, null, empty or whitespace key is left as it is; otherwise the plain value in
        // the JSON is replaced by the encrypted result.
        if (!string.IsNullOrWhiteSpace(rawLeaserApiKey))
        {
            json["LeaserApiKey"] = encryption.Encrypt(rawLeaserApiKey);
        }
    }
}
