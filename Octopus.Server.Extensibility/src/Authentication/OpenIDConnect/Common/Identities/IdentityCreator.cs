using Octopus.Server.Extensibility.Authentication.Resources;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Identities
{
    /// <summary>
    /// An identity at the provider: the subject is its external id, which is what matches the
    /// user on later sign-ins.
    /// </summary>
    public abstract class IdentityCreator : IIdentityCreator
    {
        public const string EmailClaimType = "email";
        public const string DisplayNameClaimType = "dn";
        public const string ExternalIdClaimType = "eid";

        protected abstract string ProviderName { get; }

        public Identity Create(string? email, string? displayName, string externalId)
        {
            return new Identity(ProviderName)
                .WithClaim(EmailClaimType, email)
                .WithClaim(DisplayNameClaimType, displayName)
                .WithClaim(ExternalIdClaimType, externalId);
        }
    }
}
