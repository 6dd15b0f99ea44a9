using Microsoft.Extensions.DependencyInjection;

namespace Octopus.Server.Extensibility.Web.Api;

/// <summary>
/// An extension's additions to the web host's services (its controllers), made before the host is built.
/// </summary>
public interface IContributeToWebServices
{
    void ContributeTo(IServiceCollection services);
}
