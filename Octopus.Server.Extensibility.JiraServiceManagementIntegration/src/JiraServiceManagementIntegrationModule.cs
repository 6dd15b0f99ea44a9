/*
 * Registers the Jira Service Management integration's types with Autofac, binding each to the
 * interfaces that the host and the shared ITSM code resolve. It covers the web API, configuration
 * store and settings, database setup, the task precondition and status messages, approvals, change
 * and service desk clients, metadata, validation and log appenders. Lifetimes differ: most are one
 * per lifetime scope, while the connectivity controller, change service factory and metadata
 * contributors are created per dependency.
 */
using Autofac;
using Autofac.Core;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Modules;
using Octopus.Core.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ITSM.Core.Validation;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Web;
using Octopus.Server.Extensibility.Web.Api;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration;

public class JiraServiceManagementIntegrationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        // Contributes MVC controller services, which the contributor only adds on the API web
        // server.
        builder.RegisterType<JiraServiceManagementIntegrationApiWebServiceContributor>()
            .As<IContributeToWebServices>()
            .InstancePerLifetimeScope();

        builder.RegisterType<JiraServiceManagementIntegrationConfigurationStore>()
            .As<IJiraServiceManagementIntegrationConfigurationStore>()
            .InstancePerLifetimeScope();

        builder.RegisterType<JiraServiceManagementDatabaseInitializer>()
            .As<IExecuteWhenDatabaseInitializes>()
            .InstancePerLifetimeScope();

        // One registration under two interfaces, so within a lifetime scope both resolve to the
        // same settings instance.
        builder.RegisterType<JiraServiceManagementIntegrationConfigurationSettingsProvider>()
            .As<IJiraServiceManagementIntegrationConfigurationSettings>()
            .As<IConfigurationSettingsProvider>()
            .InstancePerLifetimeScope();

        // Registered as itself so the controller type can be resolved directly, with a new
        // instance for every resolve.
        builder.RegisterType<JiraServiceManagementConnectivityCheckAction>()
            .AsSelf()
            .InstancePerDependency();

        builder.RegisterType<JsmServerTaskPrecondition>()
            .As<ITaskPrecondition>()
            .InstancePerLifetimeScopeOnly();

        builder.RegisterType<JsmServerTaskMessageContributor>()
            .As<IContributeServerTaskStatusMessages>()
            .InstancePerLifetimeScopeOnly();

        builder.RegisterType<JsmApprovalService>()
            .As<IJsmApprovalService>()
            .InstancePerLifetimeScopeOnly();

        // Exposed under every interface the factory implements rather than a single chosen one.
        builder.RegisterType<JsmChangeServiceFactory>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<JsmProjectExtensionSettingsMetadata>()
            .As<Octopus.Server.Extensibility.Extensions.Model.Projects.IContributeProjectSettingsMetadata>()
            .InstancePerDependency();

        builder.RegisterType<JsmEnvironmentExtensionSettingsMetadata>()
            .As<Octopus.Server.Extensibility.Extensions.Model.Environments.IContributeDeploymentEnvironmentSettingsMetadata>()
            .InstancePerDependency();

        builder.RegisterType<JsmProjectExtensionSettingsValidator>()
            .As<IProjectExtensionSettingsValidator>()
            .InstancePerLifetimeScope();

        // When the constructor asks for an IOctopusHttpClientFactory, Autofac supplies the
        // resolved ILoggingHttpClientFactory instead of the default registration for that
        // interface.
        builder.RegisterType<JsmHttpClientFactory>()
            .WithParameter(new ResolvedParameter((pi, _) => pi.ParameterType == typeof(IOctopusHttpClientFactory), (_, ctx) => ctx.Resolve<ILoggingHttpClientFactory>()))
            .As<IJsmHttpClientFactory>()
            .InstancePerLifetimeScope();

        // These generic registrations tie the shared ITSM context and change request abstractions
        // to JsmContext and JsmCreateChangeRequest.
        builder.RegisterType<JsmContextBuilder>()
            .As<IItsmContextBuilder<JsmContext>>()
            .InstancePerLifetimeScope();

        builder.RegisterType<JsmChangeRequestFactory>()
            .As<IChangeRequestFactory<JsmCreateChangeRequest, JsmContext>>()
            .InstancePerLifetimeScope();

        builder.RegisterType<JsmRequestTypeServiceFactory>()
            .As<IIJsmRequestTypeServiceFactory>()
            .InstancePerLifetimeScope();

        builder.RegisterType<JsmServiceDeskServiceFactory>()
            .As<IJsmServiceDeskServiceFactory>()
            .InstancePerLifetimeScope();

        // Registered only as their concrete types, so consumers must depend on the classes
        // themselves.
        builder.RegisterType<JsmStartTaskLogAppender>()
            .As<JsmStartTaskLogAppender>()
            .InstancePerLifetimeScope();

        builder.RegisterType<JsmExecutionNotesAppender>()
            .As<JsmExecutionNotesAppender>()
            .InstancePerLifetimeScope();

        // Registered under both the shared interface and the concrete type, because
        // JsmApprovalService takes JsmProviderDescriptor directly; within one scope both resolve
        // to the same instance.
        builder.RegisterType<JsmProviderDescriptor>()
            .As<IItsmProviderDescriptor>()
            .AsSelf()
            .InstancePerLifetimeScope();
    }
}
