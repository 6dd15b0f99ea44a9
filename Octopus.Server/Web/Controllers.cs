using System.Reflection;
using Autofac;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.Web.Api;

namespace Octopus.Server.Web;

/// <summary>
/// The parts' API controllers (such as the connectivity checks of the ITSM integrations). The web-service
/// contributors of the parts named here add MVC to the host's services before it is built; the controllers
/// served are those of these parts alone (016's URLs are served by the command routes).
/// </summary>
static class Controllers
{
    public static void Add(IServiceCollection services, params Assembly[] assemblies)
    {
        var builder = new ContainerBuilder();
        builder.RegisterAssemblyTypes(assemblies).AssignableTo<IContributeToWebServices>().As<IContributeToWebServices>();
        builder.RegisterType<KestrelWebServerSelector>().As<IWebServerSelector>();
        using (var contributors = builder.Build())
            foreach (var contributor in contributors.Resolve<IEnumerable<IContributeToWebServices>>())
                contributor.ContributeTo(services);

        var parts = services.Select(s => s.ImplementationInstance).OfType<ApplicationPartManager>().FirstOrDefault();
        if (parts == null)
            return;
        parts.ApplicationParts.Clear();
        foreach (var assembly in assemblies)
            parts.ApplicationParts.Add(new AssemblyPart(assembly));
    }

    public static void Map(WebApplication app)
    {
        if (app.Services.GetService<ApplicationPartManager>() != null)
            app.MapControllers();
    }

    /// <summary>The start serves its API on Kestrel.</summary>
    class KestrelWebServerSelector : IWebServerSelector
    {
        public WebServer GetWebServer() => WebServer.Kestrel;
    }
}
