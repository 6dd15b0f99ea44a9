/*
 * Declares a getter and setter pair for each OpenID Connect setting, plus the redirect path, on
 * top of the extension configuration store. The generic form binds the store to a concrete
 * configuration document type, so one class can serve both the untyped view that shared sign-in
 * code takes and the typed document store.
 */
using Octopus.Data.Model;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration
{
    public interface IOpenIDConnectConfigurationStore : IExtensionConfigurationStore
    {
        /// <summary>
        /// The server's path that the provider sends the browser back to after sign-in.
        /// </summary>
        string RedirectUri { get; }

        string? GetIssuer();
        void SetIssuer(string? issuer);
        string? GetClientId();
        void SetClientId(string? clientId);
        SensitiveString? GetClientSecret();
        void SetClientSecret(SensitiveString? clientSecret);
        /// <summary>
        /// Unlike issuer, client id and display name, these return non-nullable strings, and the
        /// configuration document gives each of them a default.
        /// </summary>
        string GetScope();
        void SetScope(string scope);
        string GetNameClaimType();
        void SetNameClaimType(string nameClaimType);
        string GetRoleClaimType();
        void SetRoleClaimType(string roleClaimType);
        string? GetDisplayName();
        void SetDisplayName(string? displayName);
        bool GetAllowAutoUserCreation();
        void SetAllowAutoUserCreation(bool allowAutoUserCreation);
    }

    public interface IOpenIDConnectConfigurationStore<TConfiguration> : IOpenIDConnectConfigurationStore, IExtensionConfigurationStore<TConfiguration>
        where TConfiguration : OpenIDConnectConfiguration
    {
    }
}
