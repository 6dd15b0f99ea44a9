namespace Octopus.Server.Extensibility.Authentication.Extensions
{
    /// <summary>
    /// Tells from the sign-in page's query string whether the provider started this sign-in itself.
    /// </summary>
    public interface ICanHandleLoginParameters
    {
        string IdentityProviderName { get; }

        /// <summary>
        /// Null when the provider has no say (it is disabled).
        /// </summary>
        bool? WasExternalLoginInitiated(string encodedQueryString);
    }
}
