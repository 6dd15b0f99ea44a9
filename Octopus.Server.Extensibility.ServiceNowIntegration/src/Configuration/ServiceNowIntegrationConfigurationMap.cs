/*
 * Pairs the ServiceNow configuration document with its nested JsonColumn type under the same
 * "servicenow-integration" id the document uses.
 */
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;

internal class ServiceNowIntegrationConfigurationMap : IExtensionConfigurationDocumentMapping<ServiceNowIntegrationConfiguration, ServiceNowIntegrationConfiguration.JsonColumn>
{
    public static string Id => "servicenow-integration";
}
