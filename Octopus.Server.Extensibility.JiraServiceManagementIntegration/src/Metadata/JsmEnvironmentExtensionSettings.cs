/*
 * Per-environment setting, serialized under the JsmChangeControlled key, which matches the
 * metadata property name.
 */
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;

public class JsmEnvironmentExtensionSettings
{
    [JsonProperty(PropertyName = "JsmChangeControlled")]
    public bool ChangeControlled { get; set; }
}
