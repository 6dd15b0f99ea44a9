namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer
{
    public interface IAuthorizationEndpointUrlBuilder
    {
        /// <summary>
        /// The provider's sign-in address for this server, asking for an authorization code.
        /// </summary>
        /// <param name="serverBaseUrl">The server's address as the browser sees it.</param>
        string Build(string serverBaseUrl, IssuerConfiguration issuerConfiguration, string nonce, string state, string codeChallenge);
    }
}
