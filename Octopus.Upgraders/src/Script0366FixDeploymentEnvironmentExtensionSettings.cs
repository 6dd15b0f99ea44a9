/*
 * For DeploymentEnvironment documents, replaces an ExtensionSettings value stored as a typed
 * object carrying "$type" with an empty array.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0366FixDeploymentEnvironmentExtensionSettings : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "DeploymentEnvironment";
        protected override string FilterTerm => "ExtensionSettings\":{\"$type";

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            // The null-forgiving operator assumes ExtensionSettings is present in every document
            // passed in.
            if (json["ExtensionSettings"]!["$type"] != null)
            {
                json["ExtensionSettings"] = JToken.FromObject(Array.Empty<ExtensionSettingsValues>());
            }
        }
        
        /// <summary>
        /// Used only as the element type of the empty array, so the stored value is just [].
        /// </summary>
        class ExtensionSettingsValues
        {
            public string ExtensionId { get; set; } = string.Empty;
            
            public object? Values { get; set; }
        }
    }
}
