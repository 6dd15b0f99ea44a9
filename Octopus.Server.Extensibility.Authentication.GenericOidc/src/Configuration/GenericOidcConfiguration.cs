/*
 * Holds the generic OpenID Connect provider's stored settings under one fixed document id, built
 * on the shared OpenID Connect configuration.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration
{
    public class GenericOidcConfiguration : OpenIDConnectConfiguration
    {
        public const string SingletonId = "authentication-generic-oidc";

        /// <summary>
        /// Passes the singleton id and the provider's fixed names to the base class.
        /// </summary>
        public GenericOidcConfiguration() : base(SingletonId, "GenericOidc", "Octopus Deploy", "1.0")
        {
        }
    }
}
