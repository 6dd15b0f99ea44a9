namespace Octopus.Server.Extensibility.HostServices.Web;

/// <summary>Tells which web server hosts the API, so extensions add their web services to that one only.</summary>
public interface IWebServerSelector
{
    WebServer GetWebServer();
}
