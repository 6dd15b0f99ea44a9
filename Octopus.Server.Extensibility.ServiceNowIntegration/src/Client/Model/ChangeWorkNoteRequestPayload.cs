/*
 * Request body for adding a work note to a change; Newtonsoft serialises the note text as the
 * work_notes field.
 */
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    class ChangeWorkNoteRequestPayload
    {
        public ChangeWorkNoteRequestPayload(string workNotes)
        {
            WorkNotes = workNotes;
        }

        [JsonProperty("work_notes")]
        public string WorkNotes { get; set; }
    }
}
