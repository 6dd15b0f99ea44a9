/*
 * Turns the ServiceNow extension's AutomaticStateTransition setting in project JSON from a boolean
 * into a string. True becomes "Review", and false, null or a missing value becomes "None". The
 * document is edited in place.
 */
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0434UpdateServiceNowAutomaticStateTransitionValueToAnEnum : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Project";
    protected override string FilterTerm => "ExtensionSettings";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // ExtensionSettings entries are walked by index. Only those whose ExtensionId is
        // servicenow-integration are rewritten.
        for (int i = 0; i < json["ExtensionSettings"].Children().ToList().Count; i++)
        {
            if (json["ExtensionSettings"][i]["ExtensionId"].Value<string>() == "servicenow-integration")
            {
                json["ExtensionSettings"][i]["Values"]["AutomaticStateTransition"] =
                    GetStateTransitionTarget(json["ExtensionSettings"][i]["Values"]["AutomaticStateTransition"]);
            }
        }
    }

    /// <summary>
    /// A missing key reaches here as null, because the JObject indexer returns null. Traced: true
    /// gives "Review"; false, JSON null or absent gives "None".
    /// </summary>
    static string GetStateTransitionTarget(JToken? token)
    {
        if (token == null || token.Type == JTokenType.Null)
            return "None";

        if (token.Value<bool>() == false)
            return "None";
        
        return "Review";
    }
}
