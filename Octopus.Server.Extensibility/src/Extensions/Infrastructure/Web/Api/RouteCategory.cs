namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api
{
    /// <summary>
    /// Whether a route is part of the API or of the website (pages a browser is sent to).
    /// </summary>
    public enum RouteCategory
    {
        Api,
        Website
    }
}
