/*
 * The editable form of the generic OpenID Connect settings, which the settings provider maps to
 * and from the stored configuration. DisplayName and Description attributes supply each field's
 * label and help text.
 */
using System.ComponentModel;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration
{
    [Description("Sign in with any OpenID Connect identity provider.")]
    public class GenericOidcConfigurationResource : ExtensionConfigurationResource
    {
        [DisplayName("Is Enabled")]
        public bool IsEnabled { get; set; }

        [DisplayName("Issuer")]
        [Description("The identity provider's address; its discovery document is read from \"/.well-known/openid-configuration\" under it.")]
        public string? Issuer { get; set; }

        [DisplayName("Client ID")]
        public string? ClientId { get; set; }

        /// <summary>
        /// Write-only: never shown; a blank value keeps the stored secret.
        /// </summary>
        [DisplayName("Client Secret")]
        public string? ClientSecret { get; set; }

        /// <summary>
        /// When saved, a null Scope, NameClaimType or RoleClaimType keeps the stored value, while
        /// an empty string replaces it.
        /// </summary>
        [DisplayName("Scope")]
        public string? Scope { get; set; }

        [DisplayName("Name Claim Type")]
        public string? NameClaimType { get; set; }

        [DisplayName("Role Claim Type")]
        public string? RoleClaimType { get; set; }

        /// <summary>
        /// Unlike Scope and the claim types, a null Issuer, ClientId or DisplayName is written over
        /// the stored value on save.
        /// </summary>
        [DisplayName("Display Name")]
        public string? DisplayName { get; set; }

        [DisplayName("Allow Auto User Creation")]
        public bool AllowAutoUserCreation { get; set; }
    }
}
