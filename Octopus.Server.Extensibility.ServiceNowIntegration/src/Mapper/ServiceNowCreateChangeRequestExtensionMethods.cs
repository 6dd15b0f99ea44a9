/*
 * Builds a ServiceNow create-change payload from the server's request. It sets the description and
 * template name, then writes each extra property pair into the payload by key through a dynamic
 * indexer.
 */
using Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Mapper;

internal static class ServiceNowCreateChangeRequestExtensionMethods
{
    public static ServiceNowCreateChangeRequestPayload ToServiceNowCreateChangeRequestPayload(this ServiceNowCreateChangeRequest source)
    {
        dynamic serviceNowCreateChangeRequest = new ServiceNowCreateChangeRequestPayload(source.Description)
        {
            TemplateName = source.TemplateName,
        };
        
        if (source.SnowPropertyValuePairs != null)
        {
            foreach (var keyValuePair in source.SnowPropertyValuePairs)
            {
                // A null value is written as an empty string.
                serviceNowCreateChangeRequest[keyValuePair.Key] = keyValuePair.Value ?? string.Empty;
            }
        }
        return serviceNowCreateChangeRequest;
    }
}
