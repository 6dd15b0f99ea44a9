using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Authentication.Resources
{
    /// <summary>
    /// A user's identity at one identity provider: the provider's name and the claims it vouches for.
    /// </summary>
    public class Identity
    {
        public Identity(string identityProviderName)
        {
            IdentityProviderName = identityProviderName;
        }

        public string IdentityProviderName { get; }

        public Dictionary<string, string> Claims { get; } = new();

        public Identity WithClaim(string type, string? value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                Claims[type] = value;
            return this;
        }
    }
}
