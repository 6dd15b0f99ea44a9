/*
 * The OpenID Connect configuration store interface, fixed to the generic provider's configuration
 * type and adding no members.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration
{
    public interface IGenericOidcConfigurationStore : IOpenIDConnectConfigurationStore<GenericOidcConfiguration>
    {
    }
}
