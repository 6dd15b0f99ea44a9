/*
 * Uses the shared JSON-column upgrader to add default PoolTemplates to the dynamicworkerpool
 * Configuration document. This happens only when that document already has both a leaser host and
 * an API key.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0403DynamicWorkerPoolTemplates : SimpleJsonColumnUpgraderScript
{
    const string DynamicWorkerPoolConfigurationId = "dynamicworkerpool";

    protected override string TableName => "Configuration";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        if (documentId == DynamicWorkerPoolConfigurationId)
        {
            // The nullable string cast turns a missing property into null rather than throwing.
            var leaserHost = (string?)json["LeaserHost"];
            var leaserApiKey = (string?)json["LeaserApiKey"];

            // A whitespace-only value counts as missing, so a document that is not fully
            // configured gets no templates.
            if (!string.IsNullOrWhiteSpace(leaserHost) && !string.IsNullOrWhiteSpace(leaserApiKey))
            {
                // Overwrites any existing PoolTemplates with two entries, serialized from
                // anonymous objects into JSON objects with Name, Description, TemplateKey and
                // Active.
                json["PoolTemplates"] = JArray.FromObject(new[]
                {
                    new
                    {
                        // Only the Windows template starts Active; the Ubuntu template is listed
                        // but inactive.
                        Name = "Hosted Windows",
                        Description = "Default pool of Windows workers from the Dynamic Worker service",
                        TemplateKey = "WindowsDefault",
                        Active = true
                    },
                    new
                    {
                        Name = "Hosted Ubuntu",
                        Description = "Default pool of Ubuntu workers from the Dynamic Worker service",
                        TemplateKey = "UbuntuDefault",
                        Active = false
                    }
                });
            }
        }
    }
}
