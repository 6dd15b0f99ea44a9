namespace Octopus.Server.Extensibility.HostServices.Web;

/// <summary>The web server that hosts the API.</summary>
public enum WebServer
{
    Kestrel,
    ApiWeb
}
