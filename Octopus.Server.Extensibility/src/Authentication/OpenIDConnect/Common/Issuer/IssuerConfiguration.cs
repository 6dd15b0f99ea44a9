/*
 * Holds the endpoints read from discovery: the issuer that tokens must name, where the browser is
 * sent to sign in, the token endpoint, and where signing keys are published; all are fixed at
 * construction.
 */
namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer
{
    /// <summary>
    /// What a provider's discovery document says about it.
    /// </summary>
    public class IssuerConfiguration
    {
        public IssuerConfiguration(string issuer, string authorizationEndpoint, string tokenEndpoint, string jwksUri)
        {
            Issuer = issuer;
            AuthorizationEndpoint = authorizationEndpoint;
            TokenEndpoint = tokenEndpoint;
            JwksUri = jwksUri;
        }

        public string Issuer { get; }
        public string AuthorizationEndpoint { get; }
        public string TokenEndpoint { get; }
        public string JwksUri { get; }
    }
}
