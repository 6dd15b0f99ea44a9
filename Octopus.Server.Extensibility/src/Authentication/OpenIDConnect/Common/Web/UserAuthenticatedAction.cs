/*
 * Completes a sign-in when the identity provider posts its answer back. ExecuteAsync reads the
 * form and passes provider errors straight to FailAsync. Otherwise it hands the state and a
 * deferred ID-token getter to SignInAsync. SignInAsync matches the state against the browser's
 * cookie, then gets a principal from the token handler, using the nonce cookie. It maps the
 * principal to a user and applies the invalid-login tracker. It then finds or creates the user,
 * writes the auth cookies and redirects to the target carried in the state. Every failure goes
 * through FailAsync, which clears the sign-in cookies and sends the browser to the sign-in page
 * with the reason.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Identities;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Infrastructure;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Tokens;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Time;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web
{
    /// <summary>
    /// The provider's answer posted back to the redirect URI (form fields "id_token" and "state"):
    /// signs the user in and sends the browser on, or back to the sign-in page with the reason.
    /// </summary>
    public abstract class UserAuthenticatedAction<TStore, TAuthTokenHandler, TIdentityCreator> : IAsyncApiAction
        where TStore : IOpenIDConnectConfigurationStore
        where TAuthTokenHandler : IAuthTokenHandler
        where TIdentityCreator : IIdentityCreator
    {
        readonly ISystemLog log;
        readonly TAuthTokenHandler authTokenHandler;
        readonly IPrincipalToUserResourceMapper principalToUserResourceMapper;
        readonly IAuthCookieCreator authCookieCreator;
        readonly IInvalidLoginTracker loginTracker;
        readonly ISleep sleep;
        readonly TIdentityCreator identityCreator;
        readonly IUrlEncoder encoder;
        readonly IUserService userService;
        readonly IAuthenticationConfigurationStore authenticationConfigurationStore;

        protected UserAuthenticatedAction(ISystemLog log,
            TAuthTokenHandler authTokenHandler,
            IPrincipalToUserResourceMapper principalToUserResourceMapper,
            TStore configurationStore,
            IAuthCookieCreator authCookieCreator,
            IInvalidLoginTracker loginTracker,
            ISleep sleep,
            TIdentityCreator identityCreator,
            IUrlEncoder encoder,
            IUserService userService,
            IAuthenticationConfigurationStore authenticationConfigurationStore)
        {
            this.log = log;
            this.authTokenHandler = authTokenHandler;
            this.principalToUserResourceMapper = principalToUserResourceMapper;
            ConfigurationStore = configurationStore;
            this.authCookieCreator = authCookieCreator;
            this.loginTracker = loginTracker;
            this.sleep = sleep;
            this.identityCreator = identityCreator;
            this.encoder = encoder;
            this.userService = userService;
            this.authenticationConfigurationStore = authenticationConfigurationStore;
        }

        protected TStore ConfigurationStore { get; }

        protected abstract string ProviderName { get; }

        public virtual async Task ExecuteAsync(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync(context.RequestAborted);
            // Any non-empty "error" field stops the sign-in. The message shows "error_description"
            // when the provider sent one and otherwise the bare "error" code.
            if (!string.IsNullOrEmpty(form["error"]))
            {
                await FailAsync(context, $"The identity provider refused the sign-in: {(string.IsNullOrEmpty(form["error_description"]) ? form["error"] : form["error_description"])}");
                return;
            }

            // The ID token is wrapped in a lambda because SignInAsync only calls it after the
            // state check passes. Subclasses rely on that order to do their own work, such as
            // redeeming a code, only for a matching state.
            await SignInAsync(context, form["state"], () => Task.FromResult<string?>(form["id_token"]));
        }

        /// <summary>
        /// Checks that the answer belongs to the sign-in started from this browser, then reads the
        /// ID token that <paramref name="getIdToken"/> gives.
        /// </summary>
        protected async Task SignInAsync(HttpContext context, string? state, Func<Task<string?>> getIdToken)
        {
            var cancellationToken = context.RequestAborted;
            // The state must be non-empty and exactly equal to the cookie set when the sign-in
            // started. A missing cookie is null and never equals a non-empty state, so an answer
            // reaching a browser that did not start the sign-in is refused.
            if (string.IsNullOrEmpty(state) || state != context.Request.Cookies[OpenIDConnectCookies.State])
            {
                await FailAsync(context, "The answer from the identity provider does not belong to a sign-in started here.");
                return;
            }

            // The handler gets the nonce this browser stored at the start, even when that cookie
            // is null. A null Principal means the token was refused, and the handler's Error, when
            // present, becomes the reason shown.
            var container = await authTokenHandler.GetPrincipalAsync(await getIdToken(), context.Request.Cookies[OpenIDConnectCookies.Nonce], cancellationToken);
            if (container.Principal == null)
            {
                await FailAsync(context, container.Error ?? "The ID token was refused.");
                return;
            }

            var userResource = principalToUserResourceMapper.MapToUserResource(container.Principal);
            // A missing remote address becomes an empty host. Attempts are then tracked per
            // username together with that empty host.
            var host = context.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
            // The tracker is consulted after the token is accepted but before any user lookup. Ban
            // stops the sign-in outright, and Slow adds a one-second delay that is cancelled if
            // the request is aborted.
            var attempt = loginTracker.BeforeAttempt(userResource.Username, host);
            if (attempt == InvalidLoginAction.Ban)
            {
                await FailAsync(context, "You have had too many failed sign-in attempts in a short period of time. Please try again later.");
                return;
            }

            if (attempt == InvalidLoginAction.Slow)
                await sleep.For(TimeSpan.FromSeconds(1), cancellationToken);

            // The identity is keyed by the token's "sub" claim when present, falling back to the
            // mapped username.
            var identity = identityCreator.Create(userResource.EmailAddress, userResource.DisplayName, container.Principal.FindFirst("sub")?.Value ?? userResource.Username);
            // The store's auto-creation setting decides whether an unknown user may be created
            // here. The token's external group ids are passed along too.
            var result = await userService.GetOrCreateUserAsync(userResource, identity, ConfigurationStore.GetAllowAutoUserCreation(), container.ExternalGroupIds, cancellationToken);
            if (!result.Succeeded)
            {
                // A failure is recorded only when the user service refuses the user. State, token
                // and ban failures above return without touching the tracker.
                loginTracker.RecordFailure(userResource.Username, host);
                await FailAsync(context, result.FailureReason ?? "The user could not be signed in.");
                return;
            }

            loginTracker.RecordSuccess(userResource.Username, host);
            // A successful result is taken to carry a user with an Id. Both are dereferenced
            // without checks.
            var user = result.User!;
            // The auth cookies go through the same Set as the sign-in cookies, so they get
            // HttpOnly, Path "/" and, on HTTPS, Secure with SameSite=None. Their expiry follows
            // the configured session timeout.
            foreach (var cookie in authCookieCreator.CreateAuthCookies(user.Id!, authenticationConfigurationStore.GetSessionTimeout()))
                OpenIDConnectCookies.Set(context, cookie.Name, cookie.Value, cookie.Expires);
            // Deleting the state, nonce and verifier once signed in means the browser does not
            // present them again for a second answer.
            OpenIDConnectCookies.Clear(context);

            log.Info($"{ProviderName}: user {user.Username} signed in");
            // The state is decoded only here, after it has matched the cookie, just to read the
            // redirect target. A null, empty or whitespace target falls back to "/".
            var redirectTo = LoginState.Decode(state).RedirectAfterLoginTo;
            context.Response.Redirect(string.IsNullOrWhiteSpace(redirectTo) ? "/" : redirectTo);
        }

        /// <summary>
        /// This logs a warning, deletes the sign-in cookies and redirects to the sign-in route with
        /// the URL-encoded reason. The returned task is already complete because nothing here
        /// awaits.
        /// </summary>
        protected Task FailAsync(HttpContext context, string reason)
        {
            log.Warn($"{ProviderName} sign-in failed: {reason}");
            OpenIDConnectCookies.Clear(context);
            context.Response.Redirect($"/app#/users/sign-in?loginError={encoder.UrlEncode(reason)}");
            return Task.CompletedTask;
        }
    }
}
