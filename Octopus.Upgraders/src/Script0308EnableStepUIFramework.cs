/*
 * Sets IsStepUiFrameworkEnabled to true in the features document of the Configuration table.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0308EnableStepUIFramework : SimpleJsonColumnUpgraderScript
{
    const string FeaturesConfigurationId = "features";

    protected override string TableName => "Configuration";

    /// <summary>
    /// No filter term is given. The document id check below limits which document changes.
    /// </summary>
    protected override string FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        if (documentId == FeaturesConfigurationId)
        {
            // Adds the flag if it is missing and overwrites it otherwise.
            json["IsStepUiFrameworkEnabled"] = true;
        }
    }
}
