/*
 * A settings-provider interface for this integration that adds no members beyond
 * IConfigurationSettingsProvider.
 */
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Configuration
{
    public interface IServiceNowIntegrationConfigurationSettings : IConfigurationSettingsProvider
    {
    }
}
