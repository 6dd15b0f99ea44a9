/*
 * Implements the OpenID Connect settings store over the extension configuration store. Each getter
 * reads one property of the stored configuration document through GetProperty, and each setter
 * changes one property through SetProperty, so callers never handle the document directly.
 * Subclasses supply only the redirect path and the concrete document type.
 */
using Octopus.Data.Model;
using Octopus.Data.Storage.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration
{
    public abstract class OpenIDConnectConfigurationStore<TConfiguration> : ExtensionConfigurationStore<TConfiguration>, IOpenIDConnectConfigurationStore<TConfiguration>
        where TConfiguration : OpenIDConnectConfiguration, new()
    {
        protected OpenIDConnectConfigurationStore(IConfigurationStore configurationStore) : base(configurationStore)
        {
        }

        /// <summary>
        /// Abstract because each provider has its own callback path;
        /// AuthorizationEndpointUrlBuilder appends it directly to the trimmed server base URL, so
        /// it has to start with a slash.
        /// </summary>
        public abstract string RedirectUri { get; }

        public string? GetIssuer() => GetProperty(doc => doc.Issuer);
        public void SetIssuer(string? issuer) => SetProperty(doc => doc.Issuer = issuer);
        public string? GetClientId() => GetProperty(doc => doc.ClientId);
        public void SetClientId(string? clientId) => SetProperty(doc => doc.ClientId = clientId);
        public SensitiveString? GetClientSecret() => GetProperty(doc => doc.ClientSecret);
        public void SetClientSecret(SensitiveString? clientSecret) => SetProperty(doc => doc.ClientSecret = clientSecret);
        /// <summary>
        /// A new document starts with "openid profile email", and this value is sent unchanged,
        /// apart from URL-encoding, as the scope of the authorization request.
        /// </summary>
        public string GetScope() => GetProperty(doc => doc.Scope);
        public void SetScope(string scope) => SetProperty(doc => doc.Scope = scope);
        public string GetNameClaimType() => GetProperty(doc => doc.NameClaimType);
        public void SetNameClaimType(string nameClaimType) => SetProperty(doc => doc.NameClaimType = nameClaimType);
        /// <summary>
        /// Read twice by the token handler: once as the role claim type for validation, and again
        /// to collect the external group ids from the principal's claims.
        /// </summary>
        public string GetRoleClaimType() => GetProperty(doc => doc.RoleClaimType);
        public void SetRoleClaimType(string roleClaimType) => SetProperty(doc => doc.RoleClaimType = roleClaimType);
        public string? GetDisplayName() => GetProperty(doc => doc.DisplayName);
        public void SetDisplayName(string? displayName) => SetProperty(doc => doc.DisplayName = displayName);
        public bool GetAllowAutoUserCreation() => GetProperty(doc => doc.AllowAutoUserCreation);
        public void SetAllowAutoUserCreation(bool allowAutoUserCreation) => SetProperty(doc => doc.AllowAutoUserCreation = allowAutoUserCreation);
    }
}
