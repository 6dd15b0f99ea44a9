/*
 * Deserializes a project's ServiceNow settings from JSON. It maps the change-controlled flag,
 * connection id and runbook ids to ServiceNow-prefixed keys, and reads the template name and
 * transition target under their own names.
 */
using Newtonsoft.Json;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;

public class ServiceNowProjectExtensionSettings
{
    [JsonProperty("ServiceNowChangeControlled")]
    public bool ChangeControlled { get; set; }
    
    [JsonProperty("ServiceNowConnectionId")]
    public string? ConnectionId { get; set; }
    
    public string? StandardChangeTemplateName { get; set; }
    
    [JsonIgnore]
    [Obsolete("Use AutomaticStateTransitionTarget instead")]
    public bool AutomaticStateTransition => AutomaticStateTransitionTarget != StateTransitionTarget.None;
    
    public StateTransitionTarget AutomaticStateTransitionTarget { get; set; }
    
    [JsonProperty("ServiceNowRunbookIds")]
    public ReferenceCollection RunbookIds { get; set; } = new();
}
