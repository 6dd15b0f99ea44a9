/*
 * Records for a ServiceNow change's state transition and the per-condition results attached to it,
 * with JSON names bound through JsonProperty. Being records, they compare by member values. The
 * Conditions array, however, compares by reference, so two transitions with equal but separate
 * arrays are not equal.
 */
using Newtonsoft.Json;

// https://developer.servicenow.com/dev.do#!/reference/api/tokyo/rest/c_TableAPI#table-schema-api

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    public record StateTransition
    {
        [JsonProperty("automatic_transition")]
        public bool AutomaticTransition { get; set; }

        [JsonProperty("conditions")]
        public StateTransitionConditions[] Conditions { get; set; }

        [JsonProperty("display_value")]
        public string DisplayValue { get; set; }

        /// <summary>
        /// From and to states are kept as raw strings and are not parsed.
        /// </summary>
        [JsonProperty("from_state")]
        public string FromState { get; set; }

        [JsonProperty("sys_id")]
        public string SysId { get; set; }

        [JsonProperty("to_state")]
        public string ToState { get; set; }

        [JsonProperty("transition_available")]
        public bool TransitionAvailable { get; set; }
    }

    public record StateTransitionConditions
    {
        /// <summary>
        /// Pairs each condition with whether it passed for this transition.
        /// </summary>
        [JsonProperty("passed")]
        public bool Passed { get; set; }

        [JsonProperty("condition")]
        public StateTransitionCondition Condition { get; set; }
    }

    public record StateTransitionCondition
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sys_id")]
        public string SysId { get; set; }
    }
}
