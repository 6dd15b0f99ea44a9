/*
 * Builds the provider's authorization URL from the discovered endpoint and the stored client
 * settings, appending the parameters of an authorization-code request with a PKCE challenge.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;
using Octopus.Server.Extensibility.HostServices.Web;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer
{
    /// <summary>
    /// Asks for an authorization code with a PKCE challenge (S256), returned to the store's
    /// redirect URI.
    /// </summary>
    public abstract class AuthorizationEndpointUrlBuilder<TStore> : IAuthorizationEndpointUrlBuilder
        where TStore : IOpenIDConnectConfigurationStore
    {
        readonly TStore configurationStore;
        readonly IUrlEncoder urlEncoder;

        protected AuthorizationEndpointUrlBuilder(TStore configurationStore, IUrlEncoder urlEncoder)
        {
            this.configurationStore = configurationStore;
            this.urlEncoder = urlEncoder;
        }

        public string Build(string serverBaseUrl, IssuerConfiguration issuerConfiguration, string nonce, string state, string codeChallenge)
        {
            // TrimEnd removes trailing slashes from the base before the path is joined, so a base
            // of "server/" and a RedirectUri of "/cb" give "server/cb" rather than "server//cb".
            var redirectUri = serverBaseUrl.TrimEnd('/') + configurationStore.RedirectUri;
            // An endpoint that already carries a query string gets "&" and any other gets "?", so
            // the provider's own parameters are kept.
            var separator = issuerConfiguration.AuthorizationEndpoint.Contains('?') ? "&" : "?";
            // Every variable value is URL-encoded, and a missing client id is sent as an empty
            // value rather than failing here.
            return issuerConfiguration.AuthorizationEndpoint + separator +
                $"client_id={urlEncoder.UrlEncode(configurationStore.GetClientId() ?? string.Empty)}" +
                $"&scope={urlEncoder.UrlEncode(configurationStore.GetScope())}" +
                "&response_type=code" +
                $"&redirect_uri={urlEncoder.UrlEncode(redirectUri)}" +
                $"&state={urlEncoder.UrlEncode(state)}" +
                $"&nonce={urlEncoder.UrlEncode(nonce)}" +
                $"&code_challenge={urlEncoder.UrlEncode(codeChallenge)}" +
                "&code_challenge_method=S256";
        }
    }
}
