/*
 * Handles the provider's answer when it comes back as a redirect carrying "code" and "state" in
 * the query. ExecuteAsync reuses the base SignInAsync, giving it a getter that redeems the code,
 * so the code is only exchanged after the state matches the cookie. RedeemCodeAsync looks up the
 * issuer's token endpoint and posts the code with the PKCE verifier from the browser's cookie. It
 * returns the "id_token" from the reply, or null, which then goes to the token handler like any
 * other token.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Identities;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Infrastructure;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Tokens;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Time;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web
{
    /// <summary>
    /// The provider's answer sent back as a redirect ("code" and "state" in the query): redeems the
    /// code at the provider's token endpoint with this sign-in's PKCE verifier, then signs the
    /// user in with the ID token it gets.
    /// </summary>
    public abstract class UserAuthenticatedPkceAction<TStore, TAuthTokenHandler, TIdentityCreator> : UserAuthenticatedAction<TStore, TAuthTokenHandler, TIdentityCreator>
        where TStore : IOpenIDConnectConfigurationStore
        where TAuthTokenHandler : IAuthTokenHandler
        where TIdentityCreator : IIdentityCreator
    {
        /// <summary>
        /// A single HttpClient is shared by all instances and requests of every closed generic type
        /// of this class.
        /// </summary>
        static readonly HttpClient HttpClient = new();
        /// <summary>
        /// The base class keeps its log private, so this class holds its own reference for the
        /// token-endpoint warning.
        /// </summary>
        readonly ISystemLog log;
        readonly IIdentityProviderConfigDiscoverer identityProviderConfigDiscoverer;

        protected UserAuthenticatedPkceAction(ISystemLog log,
            TAuthTokenHandler authTokenHandler,
            IPrincipalToUserResourceMapper principalToUserResourceMapper,
            TStore configurationStore,
            IAuthCookieCreator authCookieCreator,
            IInvalidLoginTracker loginTracker,
            ISleep sleep,
            TIdentityCreator identityCreator,
            IUrlEncoder encoder,
            IIdentityProviderConfigDiscoverer identityProviderConfigDiscoverer,
            IMediator mediator,
            IUserService userService,
            IAuthenticationConfigurationStore authenticationConfigurationStore)
            : base(log, authTokenHandler, principalToUserResourceMapper, configurationStore, authCookieCreator, loginTracker, sleep, identityCreator, encoder, userService, authenticationConfigurationStore)
        {
            this.log = log;
            this.identityProviderConfigDiscoverer = identityProviderConfigDiscoverer;
        }

        public override async Task ExecuteAsync(HttpContext context)
        {
            var query = context.Request.Query;
            // This is the same provider-error handling as the form-post action, but it reads from
            // the query string.
            if (!string.IsNullOrEmpty(query["error"]))
            {
                await FailAsync(context, $"The identity provider refused the sign-in: {(string.IsNullOrEmpty(query["error_description"]) ? query["error"] : query["error_description"])}");
                return;
            }

            // A missing "code" reaches the token endpoint as an empty string rather than stopping
            // the sign-in here.
            await SignInAsync(context, query["state"], () => RedeemCodeAsync(context, query["code"]));
        }

        async Task<string?> RedeemCodeAsync(HttpContext context, string? code)
        {
            // The issuer's discovery document supplies the token endpoint. An unset issuer is
            // passed as an empty string.
            var issuerConfiguration = await identityProviderConfigDiscoverer.GetConfigurationAsync(ConfigurationStore.GetIssuer() ?? string.Empty, context.RequestAborted);
            var fields = new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code ?? string.Empty,
                ["redirect_uri"] = OpenIDConnectCookies.ServerBaseUrl(context.Request) + ConfigurationStore.RedirectUri,
                ["client_id"] = ConfigurationStore.GetClientId() ?? string.Empty,
                ["code_verifier"] = context.Request.Cookies[OpenIDConnectCookies.CodeVerifier] ?? string.Empty
            };
            // The client secret is sent only when the store returns one.
            if (ConfigurationStore.GetClientSecret() is { } clientSecret)
                fields["client_secret"] = clientSecret.Value;

            using var response = await HttpClient.PostAsync(issuerConfiguration.TokenEndpoint, new FormUrlEncodedContent(fields), context.RequestAborted);
            var body = await response.Content.ReadAsStringAsync(context.RequestAborted);
            // A refused code is logged with its status code and body and yields null. SignInAsync
            // then passes that null to the token handler.
            if (!response.IsSuccessStatusCode)
            {
                log.Warn($"{ProviderName}: the token endpoint refused the authorization code ({(int)response.StatusCode}): {body}");
                return null;
            }

            using var json = JsonDocument.Parse(body);
            // A reply without "id_token" also yields null.
            return json.RootElement.TryGetProperty("id_token", out var idToken) ? idToken.GetString() : null;
        }
    }
}
