/*
 * Validates an ID token in steps. It discovers the issuer's endpoints, checks the token with the
 * cached signing keys, and retries once with freshly fetched keys if the key id was not found. It
 * then requires the nonce to match the one this sign-in sent and gathers the role claims as
 * external group ids. Each refusal comes back as a container holding an error message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Certificates;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Tokens
{
    /// <summary>
    /// Validates ID tokens against the configured issuer and client, with the provider's published
    /// keys, and takes the user's external groups from the role claims.
    /// </summary>
    public abstract class OpenIDConnectAuthTokenWithRolesHandler<TStore, TRetriever, TDiscoverer> : IAuthTokenHandler
        where TStore : IOpenIDConnectConfigurationStore
        where TRetriever : IKeyRetriever
        where TDiscoverer : IIdentityProviderConfigDiscoverer
    {
        readonly ISystemLog log;
        readonly TStore configurationStore;
        readonly TDiscoverer identityProviderConfigDiscoverer;
        readonly TRetriever keyRetriever;

        protected OpenIDConnectAuthTokenWithRolesHandler(ISystemLog log, TStore configurationStore, TDiscoverer identityProviderConfigDiscoverer, TRetriever keyRetriever)
        {
            this.log = log;
            this.configurationStore = configurationStore;
            this.identityProviderConfigDiscoverer = identityProviderConfigDiscoverer;
            this.keyRetriever = keyRetriever;
        }

        public async Task<ClaimsPrincipleContainer> GetPrincipalAsync(string? idToken, string? expectedNonce, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(idToken))
                return new ClaimsPrincipleContainer("No ID token was received from the identity provider.");

            // A missing issuer is passed on as an empty string; nothing here stops the sign-in
            // before discovery is tried.
            var issuer = configurationStore.GetIssuer() ?? string.Empty;
            var issuerConfiguration = await identityProviderConfigDiscoverer.GetConfigurationAsync(issuer, cancellationToken);

            var result = await ValidateAsync(idToken, issuerConfiguration, forceKeyRefresh: false, cancellationToken);
            // An unknown key id may mean the provider rolled its keys since they were read.
            if (result.Exception is SecurityTokenSignatureKeyNotFoundException)
                result = await ValidateAsync(idToken, issuerConfiguration, forceKeyRefresh: true, cancellationToken);

            // After a retry, only the second result counts; the warning logs the library's reason,
            // while the caller gets only a generic message.
            if (!result.IsValid)
            {
                log.Warn($"An ID token was refused: {result.Exception?.Message}");
                return new ClaimsPrincipleContainer("The ID token could not be validated.");
            }

            // Built from the validated identity, whose name and role claim types were set from the
            // store during validation.
            var principal = new System.Security.Claims.ClaimsPrincipal(result.ClaimsIdentity);
            // The nonce claim must be present and equal to the expected value; a null
            // expectedNonce never matches, because a missing claim fails first and any claim that
            // is present differs from null.
            if (principal.FindFirst("nonce")?.Value is not { } nonce || nonce != expectedNonce)
                return new ClaimsPrincipleContainer("The ID token does not belong to this sign-in (nonce mismatch).");

            var roleClaimType = configurationStore.GetRoleClaimType();
            // Duplicates are removed, so role claims a, b, a give groups [a, b], and a token with
            // no role claims gives an empty array.
            var groups = principal.FindAll(roleClaimType).Select(c => c.Value).Distinct().ToArray();
            return new ClaimsPrincipleContainer(principal, groups);
        }

        async Task<TokenValidationResult> ValidateAsync(string idToken, IssuerConfiguration issuerConfiguration, bool forceKeyRefresh, CancellationToken cancellationToken)
        {
            var keys = await keyRetriever.GetKeysAsync(issuerConfiguration, forceKeyRefresh, cancellationToken);
            // ClockSkew lets expiry and not-before times be off by up to five minutes, so a token
            // that expired four minutes ago still validates.
            var parameters = new TokenValidationParameters
            {
                ValidIssuer = issuerConfiguration.Issuer,
                ValidAudience = configurationStore.GetClientId(),
                IssuerSigningKeys = keys,
                NameClaimType = configurationStore.GetNameClaimType(),
                RoleClaimType = configurationStore.GetRoleClaimType(),
                ClockSkew = TimeSpan.FromMinutes(5)
            };
            // A new handler is made per call; ValidateTokenAsync reports failure through the
            // result's IsValid and Exception rather than by throwing, which the retry and the
            // refusal check above rely on.
            return await new JsonWebTokenHandler().ValidateTokenAsync(idToken, parameters);
        }
    }
}
