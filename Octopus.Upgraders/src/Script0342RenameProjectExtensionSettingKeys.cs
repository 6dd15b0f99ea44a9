/*
 * Renames keys in Project documents' ExtensionSettings. For entries whose ExtensionId is
 * servicenow-integration or jiraservicemanagement-integration, the ChangeControlled and
 * ConnectionId keys under Values get a ServiceNow or Jsm prefix, and their values are kept. The
 * base upgrader supplies each matching document; UpgradeDocument walks the array by index and
 * passes each old token to the helper.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0342RenameProjectExtensionSettingKeys: CommonUpgraders.SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "Project";
        protected override string FilterTerm => "ExtensionSettings";
        protected override void UpgradeDocument(JObject json, string documentId)
        {
            for (int i = 0; i < (json["ExtensionSettings"].Children().ToList().Count); i++)
            {
                if (json["ExtensionSettings"][i]["ExtensionId"].Value<string>() == "servicenow-integration")
                {
                    UpdatePropertyNameWithMaintainedValue<bool>(json["ExtensionSettings"][i]["Values"]["ChangeControlled"], "ServiceNowChangeControlled");    
                    UpdatePropertyNameWithMaintainedValue<string>(json["ExtensionSettings"][i]["Values"]["ConnectionId"], "ServiceNowConnectionId");    
                }

                if (json["ExtensionSettings"][i]["ExtensionId"].Value<string>() == "jiraservicemanagement-integration")
                {
                    UpdatePropertyNameWithMaintainedValue<bool>(json["ExtensionSettings"][i]["Values"]["ChangeControlled"], "JsmChangeControlled");    
                    UpdatePropertyNameWithMaintainedValue<string>(json["ExtensionSettings"][i]["Values"]["ConnectionId"], "JsmConnectionId");    
                }
            }
        }

        private void UpdatePropertyNameWithMaintainedValue<TValue>(JToken? token, string newPropertyName)
        {
            if (token is null) return;
            // The new property is inserted next to the old one before the old JProperty is
            // removed, so the key keeps its position. A missing key gives a null token and is
            // skipped.
            token.Parent!.AddAfterSelf(new JProperty(newPropertyName, token.Value<TValue>()));
            token.Parent!.Remove();
        }
    }
}
