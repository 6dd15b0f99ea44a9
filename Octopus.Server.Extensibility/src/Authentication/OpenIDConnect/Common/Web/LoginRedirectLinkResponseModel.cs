namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web
{
    /// <summary>
    /// The answer to a sign-in start: the provider's address that the browser goes to next.
    /// </summary>
    public class LoginRedirectLinkResponseModel
    {
        public LoginRedirectLinkResponseModel(string externalAuthenticationUrl)
        {
            ExternalAuthenticationUrl = externalAuthenticationUrl;
        }

        public string ExternalAuthenticationUrl { get; }
    }
}
