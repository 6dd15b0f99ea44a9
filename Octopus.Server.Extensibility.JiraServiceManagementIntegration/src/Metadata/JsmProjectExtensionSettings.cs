/*
 * Per-project settings payload. The JSON names of the first three properties match the metadata
 * base constants, while the service desk project name is serialized under its own property name.
 */
using Newtonsoft.Json;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;

public class JsmProjectExtensionSettings
{
    [JsonProperty(PropertyName = "JsmChangeControlled")]
    public bool ChangeControlled { get; set; }

    [JsonProperty(PropertyName = "JsmConnectionId")]
    public string? ConnectionId { get; set; }

    [JsonProperty(PropertyName = "JsmRunbookIds")]
    public ReferenceCollection RunbookIds { get; set; } = [];

    public string? ServiceDeskProjectName { get; set; }
}
