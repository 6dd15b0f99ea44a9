/*
 * Starts a sign-in. It binds the requested redirect target and fetches the issuer's discovery
 * document, answering 400 with a JSON error if that fails. It then makes a fresh state, nonce and
 * PKCE code verifier and builds the provider's authorization URL with the code challenge. It
 * stores all three values in cookies and returns the URL as JSON. The callback actions later
 * compare the provider's answer against exactly these cookies.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web
{
    /// <summary>
    /// Starts a sign-in: answers with the provider's authorization address, and keeps the state,
    /// nonce and PKCE verifier of this sign-in in the browser's cookies.
    /// </summary>
    public abstract class UserAuthenticationAction<TStore> : IAsyncApiAction
        where TStore : IOpenIDConnectConfigurationStore
    {
        readonly ISystemLog log;
        readonly TStore configurationStore;
        readonly IIdentityProviderConfigDiscoverer identityProviderConfigDiscoverer;
        readonly IAuthorizationEndpointUrlBuilder urlBuilder;
        readonly IApiActionModelBinder modelBinder;

        protected UserAuthenticationAction(ISystemLog log,
            TStore configurationStore,
            IIdentityProviderConfigDiscoverer identityProviderConfigDiscoverer,
            IAuthorizationEndpointUrlBuilder urlBuilder,
            IApiActionModelBinder modelBinder,
            IAuthenticationConfigurationStore authenticationConfigurationStore,
            IMediator mediator)
        {
            this.log = log;
            this.configurationStore = configurationStore;
            this.identityProviderConfigDiscoverer = identityProviderConfigDiscoverer;
            this.urlBuilder = urlBuilder;
            this.modelBinder = modelBinder;
        }

        public async Task ExecuteAsync(HttpContext context)
        {
            var model = await modelBinder.BindAsync<LoginRedirectLinkRequestModel>(context);

            IssuerConfiguration issuerConfiguration;
            try
            {
                // If discovery throws, the sign-in stops before any cookie is set, so an earlier
                // sign-in's cookies stay as they were.
                issuerConfiguration = await identityProviderConfigDiscoverer.GetConfigurationAsync(configurationStore.GetIssuer() ?? string.Empty, context.RequestAborted);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Could not read the identity provider's discovery document");
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsJsonAsync(new { ErrorMessage = $"Could not reach the identity provider: {ex.Message}" });
                return;
            }

            // The random Id makes every state unique, which is what lets the callback's exact
            // match tie the answer to this browser. The redirect target travels inside the state
            // rather than in a cookie.
            var state = new LoginState { Id = OpenIDConnectCookies.NewRandomValue(), RedirectAfterLoginTo = model.RedirectAfterLoginTo }.Encode();
            var nonce = OpenIDConnectCookies.NewRandomValue();
            // Only the SHA-256 challenge of the verifier goes into the URL. The verifier itself
            // stays in the cookie until the code is redeemed.
            var codeVerifier = OpenIDConnectCookies.NewRandomValue();
            var url = urlBuilder.Build(OpenIDConnectCookies.ServerBaseUrl(context.Request), issuerConfiguration, nonce, state, OpenIDConnectCookies.CodeChallengeFor(codeVerifier));

            // The cookies are given no expiry, so they last for the browser session. They must be
            // appended before the JSON body is written, because headers cannot change once the
            // response has started.
            OpenIDConnectCookies.Set(context, OpenIDConnectCookies.State, state);
            OpenIDConnectCookies.Set(context, OpenIDConnectCookies.Nonce, nonce);
            OpenIDConnectCookies.Set(context, OpenIDConnectCookies.CodeVerifier, codeVerifier);
            await context.Response.WriteAsJsonAsync(new LoginRedirectLinkResponseModel(url));
        }
    }
}
