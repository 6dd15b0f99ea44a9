namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web
{
    /// <summary>
    /// The body of a sign-in start: where to send the browser once signed in.
    /// </summary>
    public class LoginRedirectLinkRequestModel
    {
        public string? RedirectAfterLoginTo { get; set; }
    }
}
