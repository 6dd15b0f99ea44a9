/*
 * Renames the ServiceNow extension's AutomaticStateTransition key to
 * AutomaticStateTransitionTarget in each project's ExtensionSettings. The value is kept, and other
 * extensions are not touched.
 */
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0436UpdateServiceNowAutomaticStateTransitionPropertyName : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Project";
    protected override string FilterTerm => "ExtensionSettings";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        for (int i = 0; i < json["ExtensionSettings"].Children().ToList().Count; i++)
        {
            if (json["ExtensionSettings"][i]["ExtensionId"].Value<string>() == "servicenow-integration")
            {
                UpdatePropertyNameWithMaintainedValue(json["ExtensionSettings"][i]["Values"]["AutomaticStateTransition"], "AutomaticStateTransitionTarget");
            }
        }
    }

    /// <summary>
    /// token is the property value, and its Parent is the JProperty. The new property is inserted
    /// just after the old one before the old one is removed, so key order is kept. A missing key
    /// arrives as null and nothing changes. Example: "AutomaticStateTransition": "Review" becomes
    /// "AutomaticStateTransitionTarget": "Review".
    /// </summary>
    static void UpdatePropertyNameWithMaintainedValue(JToken? token, string newPropertyName)
    {
        if (token == null)
        {
            return;
        }
        
        token.Parent!.AddAfterSelf(new JProperty(newPropertyName, token.Value<string>()));
        token.Parent!.Remove();
    }
}
