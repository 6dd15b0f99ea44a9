using Octopus.Data.Model;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration
{
    /// <summary>
    /// The settings every OpenID Connect provider keeps: where the provider is (its issuer), how
    /// this server is known to it (client id and secret) and how its tokens are read.
    /// </summary>
    public abstract class OpenIDConnectConfiguration : ExtensionConfigurationDocument
    {
        protected OpenIDConnectConfiguration(string id, string name, string author, string configurationSchemaVersion)
            : base(id, name, author, configurationSchemaVersion)
        {
        }

        public string? Issuer { get; set; }
        public string? ClientId { get; set; }
        public SensitiveString? ClientSecret { get; set; }
        public string Scope { get; set; } = "openid profile email";
        public string NameClaimType { get; set; } = "name";
        public string RoleClaimType { get; set; } = "roles";
        public string? DisplayName { get; set; }
        public bool AllowAutoUserCreation { get; set; } = true;
    }
}
