/*
 * Extends the shared change request with an optional template name and a string dictionary of
 * extra field values, and derives the emergency flag from the type.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.Extensibility.ITSM.Core.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Model
{
    public class ServiceNowCreateChangeRequest : CreateChangeRequest
    {
        public ServiceNowCreateChangeRequest(string description, string type, Dictionary<string,string> snowPropertyValuePairs, string templateName = null)
            : base(description,
                type)
        {
            TemplateName = templateName;
            SnowPropertyValuePairs = snowPropertyValuePairs;
        }

        public string TemplateName { get; set; }
        /// <summary>
        /// Compares case-insensitively, so "emergency" also matches; Type must be non-null when
        /// this is read.
        /// </summary>
        public bool IsEmergencyChangeRequest => Type.Equals("Emergency", StringComparison.OrdinalIgnoreCase);
        public Dictionary<string,string> SnowPropertyValuePairs { get; set; }
    }
}
