using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.CoreUtilities;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Mapper;

internal static class MapChangeRequestToJsmClientRequestExtensionMethods
{
    /// <summary>
    /// The change description fills both summary and description unless the value pairs override
    /// them.
    /// </summary>
    public static JsmCreateChangeRequestPayload ToJsmCreateChangeRequestPayload(this JsmCreateChangeRequest source)
    {
        var requestFieldValues = new RequestFieldValues
        {
            Summary = source.Description,
            Description = source.Description
        };
        if (source.JsmPropertyValuePairs is not null && source.JsmPropertyValuePairs.Any())
        {
            // This lookup is case-sensitive, but the filter below excludes any casing of these
            // keys, so a "Summary" key is dropped and never applied.
            if (source.JsmPropertyValuePairs.TryGetValue("summary", out var summary)
                && !string.IsNullOrWhiteSpace(summary))
            {
                requestFieldValues.Summary = summary;
            }

            if (source.JsmPropertyValuePairs.TryGetValue("description", out var description)
                && !string.IsNullOrWhiteSpace(description))
            {
                requestFieldValues.Description = description;
            }

            // Blank values are dropped. Example: {"priority":"3","labels":"[\"a\"]"} becomes
            // priority 3 as an int and labels as a JSON array.
            var additionalFields = source.JsmPropertyValuePairs
                .Where(kvp => !string.IsNullOrWhiteSpace(kvp.Value))
                .Where(kvp => !kvp.Key.Equals("summary", StringComparison.OrdinalIgnoreCase)
                    && !kvp.Key.Equals("description", StringComparison.OrdinalIgnoreCase))
                .ToDictionary(
                    kvp => kvp.Key,
                    kvp => convertValue(kvp.Value)
                );

            // Extra fields are attached only when at least one remains, so an empty set is not
            // sent.
            if (additionalFields.Any())
            {
                requestFieldValues.AdditionalFields = additionalFields!;
            }
        }

        return new JsmCreateChangeRequestPayload(source.ServiceDeskId, source.Type)
        {
            RequestFieldValues = requestFieldValues
        };
    }

    /// <summary>
    /// Converts a value to a JSON object, number, integer, or array if possible
    /// https://developer.atlassian.com/cloud/jira/service-desk/rest/api-group-customer/#other-field-types
    /// </summary>
    /// <remarks>
    /// This is quick and dirty - if we really wanted to get clever we should fetch the field metadata in the controller and then use that to 
    /// convert the value here but the UI won't really allow you to enter arrays or nested JSON objects for custom fields, so unless users 
    /// know what they are doing then want proper access to the API body they aren't going to be able to send that data anyway
    /// </remarks>
    public static object convertValue(string value)
    {
        // A null or empty value is returned as it is.
        if (value.IsNullOrEmpty()) return value;

        // Try to parse as JSON first
        if (isJsonString(value))
        {
            return JToken.Parse(value);
        }
        
        // Try to parse as integer
        if (int.TryParse(value, out var intValue))
        {
            return intValue;
        }
        
        // Return as string
        return value;
    }

    public static bool isJsonString(string value)
    {
        value = value.Trim();
        // Only text wrapped in braces or brackets is attempted, so plain numbers and quoted
        // strings are never parsed as JSON.
        if ((value.StartsWith("{") && value.EndsWith("}")) || // For object
            (value.StartsWith("[") && value.EndsWith("]")))   // For array
        {
            try
            {
                JToken.Parse(value);
                return true;
            }
            catch
            {
                return false;
            }
        }
        return false;
    }
}
