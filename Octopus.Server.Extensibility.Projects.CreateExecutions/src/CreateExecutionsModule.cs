/*
 * Registers this extension's services with Autofac: web-service and home-link contributors, plus
 * runbook plan, package version and git ref resolvers.
 */
using Autofac;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.Web.Api;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public class CreateExecutionsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The two contributors use Autofac's default lifetime, so each resolve gets a new
            // instance; they are exposed only through their interfaces.
            builder.RegisterType<ExecutionsCreateApiWebServiceContributor>().As<IContributeToWebServices>();
            builder.RegisterType<ExecutionsCreateApiLinksContributor>().As<ISpaceScopedHomeLinksContributor>();
            // InstancePerLifetimeScope shares one instance of each resolver within a scope, such
            // as a single request scope.
            builder.RegisterType<GitRunbookRunPlanBuilder>().As<IGitRunbookRunPlanBuilder>().InstancePerLifetimeScope();
            builder.RegisterType<PackageVersionResolver>().As<IPackageVersionResolver>().InstancePerLifetimeScope();
            builder.RegisterType<GitResourceGitRefResolver>().As<IGitResourceGitRefResolver>().InstancePerLifetimeScope();
        }
    }
}
