/*
 * Adds MVC controller support to the service collection so controllers are resolved from the
 * container, but only on the API web server.
 */
using Microsoft.Extensions.DependencyInjection;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.Web.Api;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Web;

class JiraServiceManagementIntegrationApiWebServiceContributor(IWebServerSelector webServerSelector) : IContributeToWebServices
{
    public void ContributeTo(IServiceCollection services)
    {
        // Any other web server leaves the services untouched.
        if (webServerSelector.GetWebServer() != HostServices.Web.WebServer.ApiWeb)
        {
            return;
        }

        services.AddMvcCore()
            .AddControllersAsServices();
    }
}
