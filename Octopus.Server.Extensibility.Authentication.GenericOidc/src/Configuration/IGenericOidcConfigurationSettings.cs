/*
 * A distinct settings-provider interface for the generic OpenID Connect provider, adding no
 * members.
 */
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration
{
    public interface IGenericOidcConfigurationSettings : IConfigurationSettingsProvider
    {
    }
}
