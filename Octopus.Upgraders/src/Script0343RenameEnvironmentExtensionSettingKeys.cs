/*
 * Does the same key rename as the Project upgrade, applied to DeploymentEnvironment documents. In
 * each ExtensionSettings entry for servicenow-integration or jiraservicemanagement-integration,
 * only the ChangeControlled key under Values is renamed, to ServiceNowChangeControlled or
 * JsmChangeControlled. The value is read as a bool and written back under the new name.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0343RenameEnvironmentExtensionSettingKeys: CommonUpgraders.SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "DeploymentEnvironment";
        protected override string FilterTerm => "ExtensionSettings";
        protected override void UpgradeDocument(JObject json, string documentId)
        {
            for (int i = 0; i < (json["ExtensionSettings"].Children().ToList().Count); i++)
            {
                if (json["ExtensionSettings"][i]["ExtensionId"].Value<string>() == "servicenow-integration")
                {
                    UpdatePropertyNameWithMaintainedValue<bool>(json["ExtensionSettings"][i]["Values"]["ChangeControlled"], "ServiceNowChangeControlled");    
                }

                if (json["ExtensionSettings"][i]["ExtensionId"].Value<string>() == "jiraservicemanagement-integration")
                {
                    UpdatePropertyNameWithMaintainedValue<bool>(json["ExtensionSettings"][i]["Values"]["ChangeControlled"], "JsmChangeControlled");    
                }
            }
        }

        private void UpdatePropertyNameWithMaintainedValue<TValue>(JToken? token, string newPropertyName)
        {
            if (token is null) return;
            // The renamed property is added after the old one, and only then is the old JProperty
            // removed, which keeps the key in the same place. Absent keys are left alone.
            token.Parent!.AddAfterSelf(new JProperty(newPropertyName, token.Value<TValue>()));
            token.Parent!.Remove();
        }
    }
}
