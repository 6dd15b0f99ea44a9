namespace Octopus.Server.Extensibility.Authentication.Extensions.Identities
{
    /// <summary>
    /// A provider whose users are matched by the identities (claims) it issues.
    /// </summary>
    public interface IUseAuthenticationIdentities
    {
        string IdentityProviderName { get; }
    }
}
