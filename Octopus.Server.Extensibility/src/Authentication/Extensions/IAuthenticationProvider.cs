namespace Octopus.Server.Extensibility.Authentication.Extensions
{
    /// <summary>
    /// A way to sign in to the server.
    /// </summary>
    public interface IAuthenticationProvider
    {
        string IdentityProviderName { get; }
        string DisplayName { get; }
        /// <summary>
        /// Switched on and fully configured.
        /// </summary>
        bool IsEnabled { get; }
    }
}
