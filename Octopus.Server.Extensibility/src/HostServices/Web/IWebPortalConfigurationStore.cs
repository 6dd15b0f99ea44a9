namespace Octopus.Server.Extensibility.HostServices.Web;

/// <summary>
/// The web portal's settings, as extensions that contribute to the web host are handed them.
/// </summary>
public interface IWebPortalConfigurationStore
{
}
