/*
 * Registers MVC core with controllers resolved as services, but only when the host's selected web
 * server is Kestrel. For any other web server the service collection is left untouched.
 */
using Microsoft.Extensions.DependencyInjection;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.Web.Api;

namespace Octopus.Server.Extensibility.ServiceNowIntegration;

public class ServiceNowIntegrationApiWebServiceContributor : IContributeToWebServices
{
    public void ContributeTo(IServiceCollection services)
    {
        if (webServerSelector.GetWebServer() != WebServer.Kestrel)
        {
            return;
        }

          services.AddMvcCore().AddControllersAsServices();
    }

    private readonly IWebServerSelector webServerSelector;
    public ServiceNowIntegrationApiWebServiceContributor(IWebServerSelector webServerSelector)
    {
        this.webServerSelector = webServerSelector;
    }
}
