/*
 * Decides whether an incoming login query string belongs to this provider by comparing its "iss"
 * parameter with the configured issuer.
 */
using System;
using System.Linq;
using Octopus.Server.Extensibility.Authentication.Extensions;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common;
using Octopus.Server.Extensibility.Authentication.Web;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Web
{
    class GenericOidcLoginParametersHandler : ICanHandleLoginParameters
    {
        readonly IGenericOidcConfigurationStore configurationStore;

        public GenericOidcLoginParametersHandler(IGenericOidcConfigurationStore configurationStore)
        {
            this.configurationStore = configurationStore;
        }

        public string IdentityProviderName => GenericOidcAuthenticationProvider.ProviderName;

        /// <summary>
        /// Returns null when the provider is disabled, so the caller can tell "not applicable" from
        /// "no". Otherwise it returns true only if an "iss" parameter exists and equals the issuer
        /// ignoring case. A value that differs only in letter case matches, but one with an extra
        /// trailing slash does not.
        /// </summary>
        public bool? WasExternalLoginInitiated(string encodedQueryString)
        {
            if (!configurationStore.GetIsEnabled())
                return null;

            var qs = new EncodedQueryStringParser().Parse(encodedQueryString);

            // Only the first "iss" parameter is considered if the query string repeats it.
            var issuerParam = qs.FirstOrDefault(p => p.Name == "iss");
            var issuer = configurationStore.GetIssuer();

            return issuerParam != null && string.Compare(issuer, issuerParam.Value, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
