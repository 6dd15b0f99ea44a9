/*
 * Change request to be created. It adds the service desk id and the field-value pairs, which the
 * mapper uses to override the summary and description and to fill extra fields.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.ITSM.Core.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

public class JsmCreateChangeRequest(
    string serviceDeskId,
    string description,
    string type,
    Dictionary<string, string> jsmPropertyValuePairs) : CreateChangeRequest(description, type)
    {
        public string ServiceDeskId { get; set; } = serviceDeskId;
        public Dictionary<string, string> JsmPropertyValuePairs { get; set; } = jsmPropertyValuePairs;
    }
