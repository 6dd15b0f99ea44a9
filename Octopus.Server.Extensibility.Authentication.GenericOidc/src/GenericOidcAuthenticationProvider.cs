/*
 * Describes the generic OpenID Connect provider to the host: its fixed provider name, a display
 * name that can be configured, the file prefix for its contributed content, and checks that report
 * why its configuration cannot be used.
 */
using System;
using System.Collections.Generic;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc
{
    class GenericOidcAuthenticationProvider : OpenIDConnectAuthenticationProvider<IGenericOidcConfigurationStore>
    {
        /// <summary>
        /// The same constant is used by the login parameters handler and the callback actions, so
        /// they all name one provider.
        /// </summary>
        public const string ProviderName = "OpenID Connect";

        public GenericOidcAuthenticationProvider(ISystemLog log, IGenericOidcConfigurationStore configurationStore) : base(log, configurationStore)
        {}

        /// <summary>
        /// Reads the store on each access. A blank or whitespace value such as "  " falls back to
        /// "OpenID Connect".
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var displayName = ConfigurationStore.GetDisplayName();
                if (string.IsNullOrWhiteSpace(displayName))
                    return IdentityProviderName;

                return displayName;
            }
        }

        public override string IdentityProviderName => ProviderName;

        public override string FilenamePrefix => "genericOidc";
        
        /// <summary>
        /// Yields one message per problem, and an empty sequence means nothing to report. A null or
        /// empty issuer yields both the "no issuer" and the "absolute URI" messages, because the
        /// well-formed check also fails on it.
        /// </summary>
        protected override IEnumerable<string> ReasonsWhyConfigIsIncomplete()
        {
            var issuer = ConfigurationStore.GetIssuer();
            if (string.IsNullOrWhiteSpace(issuer))
                yield return $"No {IdentityProviderName} issuer specified";

            if (!Uri.IsWellFormedUriString(issuer, UriKind.Absolute))
                yield return $"The {IdentityProviderName} issuer must be an absolute URI";

            if (string.IsNullOrWhiteSpace(ConfigurationStore.GetClientId()))
                yield return $"No {IdentityProviderName} Client ID specified";
        }
    }
}
