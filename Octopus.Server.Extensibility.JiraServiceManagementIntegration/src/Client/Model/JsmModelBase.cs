/*
 * Describes JSM catalogue entities that share an id and links: service desks with their project
 * details, issue types, and request types.
 */
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model
{
    public class JsmModelBase
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("_links")]
        public Links Links { get; set; }
    }

    public class JsmServiceDesk : JsmModelBase
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; } // Project that has been made a service project

        [JsonProperty("projectName")]
        public string Name { get; set; }

        [JsonProperty("projectKey")]
        public string Key { get; set; }
    }

    internal class JsmIssueType : JsmModelBase
    {
        [JsonProperty("untranslatedName")]
        public string? UntranslatedName { get; set; }
    }

    internal class JsmRequestType : JsmModelBase
    {
        /// <summary>
        /// These properties carry no JsonProperty attributes, so Json.NET matches them by name,
        /// case-insensitively when deserializing.
        /// </summary>
        public string Name { get; set; }
        public string IssueTypeId { get; set; }
    }
}
