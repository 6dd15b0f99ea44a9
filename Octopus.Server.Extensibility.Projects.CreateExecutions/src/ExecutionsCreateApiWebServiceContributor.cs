/*
 * Registers MVC core with controllers added as services, so each controller instance is built from
 * the dependency-injection container and gets its dependencies through constructor injection like
 * any other registered service.
 */
using Microsoft.Extensions.DependencyInjection;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.Web.Api;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public class ExecutionsCreateApiWebServiceContributor : IContributeToWebServices
    {
        readonly IWebPortalConfigurationStore configuration;

        public ExecutionsCreateApiWebServiceContributor(IWebPortalConfigurationStore configuration)
        {
            this.configuration = configuration;
        }

        public void ContributeTo(IServiceCollection services)
        {
            services
                .AddMvcCore()
                .AddControllersAsServices();
        }
    }
}
