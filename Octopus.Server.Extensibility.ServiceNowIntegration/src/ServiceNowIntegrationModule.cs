/*
 * An Autofac module that wires the ServiceNow integration into the server container. It covers the
 * web service contribution, database initialisation and global configuration store, plus settings
 * metadata for environments and projects. It also registers the ITSM task precondition and
 * approval pipeline, the ServiceNow HTTP client, and the change request services. Registrations
 * differ in lifetime (per dependency, per lifetime scope, or the container default), and several
 * types are exposed under more than one service.
 */
using Autofac;
using Autofac.Core;
using JetBrains.Annotations;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Modules;
using Octopus.Core.Resources;
using Octopus.Core.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.Extensions.Model.Environments;
using Octopus.Server.Extensibility.Extensions.Model.Projects;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ITSM.Core.Validation;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;
using Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;
using Octopus.Server.Extensibility.ServiceNowIntegration.Telemetry;
using Octopus.Server.Extensibility.ServiceNowIntegration.Web;
using Octopus.Server.Extensibility.Web.Api;

namespace Octopus.Server.Extensibility.ServiceNowIntegration;

[UsedImplicitly]
public class ServiceNowIntegrationModule : Module
{
    /// <summary>
    /// Registrations with no explicit lifetime use Autofac's default, which creates a new instance
    /// per resolution. The client factory receives an ILoggingHttpClientFactory wherever its
    /// constructor asks for an IOctopusHttpClientFactory. As a result, ServiceNow clients are built
    /// on the logging factory rather than whatever the container maps to IOctopusHttpClientFactory.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        // Web services
        builder.RegisterType<ServiceNowIntegrationApiWebServiceContributor>().As<IContributeToWebServices>();

        // Database
        builder.RegisterType<ServiceNowDatabaseInitializer>().As<IExecuteWhenDatabaseInitializes>().InstancePerLifetimeScope();

        // Global configuration
        builder.RegisterType<ServiceNowIntegrationConfigurationStore>().As<IServiceNowIntegrationConfigurationStore>().InstancePerLifetimeScope();
        // One registration serves both interfaces. Within a lifetime scope, the settings reader
        // and the configuration settings provider therefore resolve to the same instance.
        builder.RegisterType<ServiceNowIntegrationConfigurationSettingsProvider>()
            .As<IServiceNowIntegrationConfigurationSettings>()
            .As<IConfigurationSettingsProvider>()
            .InstancePerLifetimeScope();
        // The connectivity check is a controller. Registering it as itself with a fresh instance
        // per resolution lets the MVC setup from AddControllersAsServices resolve it from this
        // container.
        builder.RegisterType<ServiceNowConnectivityCheckAction>().AsSelf().InstancePerDependency();

        // Environment settings
        builder.RegisterType<ServiceNowEnvironmentExtensionSettingsMetadata>().As<IContributeDeploymentEnvironmentSettingsMetadata>().InstancePerDependency();

        // Project settings
        builder.RegisterType<ServiceNowProjectExtensionSettingsMetadata>().As<IContributeProjectSettingsMetadata>();

        // ITSM provider
        builder.RegisterType<ServiceNowTaskPrecondition>().As<ITaskPrecondition>().InstancePerLifetimeScopeOnly();
        builder.RegisterType<ServiceNowServerTaskMessageContributor>().As<IContributeServerTaskStatusMessages>().InstancePerLifetimeScopeOnly();
        builder.RegisterType<ServiceNowApprovalService>().As<IServiceNowApprovalService>().InstancePerLifetimeScopeOnly();
        builder.RegisterType<ServiceNowContextBuilder>().As<IItsmContextBuilder<ServiceNowContext>>().InstancePerLifetimeScopeOnly();
        builder.RegisterType<ItsmExecutionAuditLogger>().As<IItsmExecutionAuditLogger>().InstancePerLifetimeScopeOnly();

        builder.RegisterType<ServiceNowProjectExtensionSettingsValidator>().As<IProjectExtensionSettingsValidator>().InstancePerLifetimeScope();

        // ServiceNow client
        builder.RegisterType<ServiceNowClientFactory>()
            .WithParameter(new ResolvedParameter(
                (pi, ctx) => pi.ParameterType == typeof(IOctopusHttpClientFactory),
                (pi, ctx) => ctx.Resolve<ILoggingHttpClientFactory>()))
            .As<IServiceNowClientFactory>()
            .InstancePerLifetimeScopeOnly();

        // ServiceNow Change service
        builder.RegisterType<ServiceNowChangeServiceFactory>().AsImplementedInterfaces().InstancePerDependency();

        builder.RegisterType<ServiceNowChangeRequestFactory>().As<IChangeRequestFactory<ServiceNowCreateChangeRequest, ServiceNowContext>>();
        builder.RegisterType<ServiceNowContinuousExecutionCompleter>().As<ICompleteChangeRequest>().InstancePerLifetimeScope();
        // This type and the next are registered only under their concrete classes. Consumers must
        // depend on the classes themselves, not on an interface.
        builder.RegisterType<ServiceNowExecutionNotesAppender>().As<ServiceNowExecutionNotesAppender>().InstancePerLifetimeScope();
        builder.RegisterType<ServiceNowStartTaskLogAppender>().As<ServiceNowStartTaskLogAppender>().InstancePerLifetimeScope();

        // Exposed both as itself and as IItsmProviderDescriptor. Either way it resolves to the
        // same instance within a lifetime scope.
        builder.RegisterType<ServiceNowProviderDescriptor>().AsSelf().As<IItsmProviderDescriptor>().InstancePerLifetimeScope();
    }
}
