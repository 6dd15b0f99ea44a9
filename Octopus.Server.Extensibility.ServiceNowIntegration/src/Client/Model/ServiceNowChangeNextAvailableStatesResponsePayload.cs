/*
 * Response model for a change's nextstates call, holding the state ids that may follow, a map from
 * state id to display label, and the transitions with their conditions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NodaTime;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    public class ServiceNowChangeNextAvailableStatesResponsePayload : ServiceNowApiResultModelBase
    {
        [System.Text.Json.Serialization.JsonConstructor]
        public ServiceNowChangeNextAvailableStatesResponsePayload(ServiceNowSysId sysId) : base(sysId)
        {
        }

        [JsonProperty("available_states")]
        public string[]? AvailableStates { get; set; }

        [JsonProperty("state_label")]
        public Dictionary<string, string>? StateLabels { get; set; }

        /// <summary>
        /// Each array is one group of transitions; CanTransitionToState searches every group for
        /// one that targets the wanted state id.
        /// </summary>
        [JsonProperty("state_transitions")]
        public IEnumerable<StateTransition[]>? StateTransitions { get; set; }
    }
}
