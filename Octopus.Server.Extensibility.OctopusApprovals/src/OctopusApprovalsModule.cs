/*
 * Registers the Octopus approvals extension's services with an Autofac container: database
 * initialization, configuration storage and settings, environment and project settings metadata,
 * the task precondition and its approval service, ITSM context and change-request factories, and
 * policy resolution. Each registration maps a concrete type to the interfaces the host resolves,
 * and each type gets its own lifetime. The registered services find each other through the
 * container; for example, the approval service takes the provider descriptor registered below.
 */
using Autofac;
using Octopus.Core.Features.Approvals;
using Octopus.Core.Modules;
using Octopus.Core.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Extensions.Model.Environments;
using Octopus.Server.Extensibility.Extensions.Model.Projects;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.OctopusApprovals.Client;
using Octopus.Server.Extensibility.OctopusApprovals.Configuration;
using Octopus.Server.Extensibility.OctopusApprovals.Metadata;
using Octopus.Server.Extensibility.OctopusApprovals.Model;
using Octopus.Server.Extensibility.OctopusApprovals.Precondition;

namespace Octopus.Server.Extensibility.OctopusApprovals;

public class OctopusApprovalsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        
        builder
            .RegisterType<OctopusApprovalsDatabaseInitializer>()
            .As<IExecuteWhenDatabaseInitializes>()
            .InstancePerLifetimeScope();
        
        builder
            .RegisterType<OctopusApprovalsConfigurationStore>()
            .As<IOctopusApprovalsConfigurationStore>()
            .InstancePerLifetimeScope();
        
        // One registration serves both interfaces, so within a lifetime scope the settings and the
        // provider resolve to the same instance.
        builder
            .RegisterType<OctopusApprovalsConfigurationSettingsProvider>()
            .As<IOctopusApprovalsConfigurationSettings>()
            .As<IConfigurationSettingsProvider>()
            .InstancePerLifetimeScope();
        
        // End Database stuff
        builder
            .RegisterType<OctopusApprovalsEnvironmentExtensionSettingsMetadata>()
            .As<IContributeDeploymentEnvironmentSettingsMetadata>()
            .InstancePerDependency();

        // No lifetime is given, so Autofac's default applies and each resolution gets a new
        // instance.
        builder
            .RegisterType<OctopusApprovalsProjectExtensionSettingsMetadata>()
            .As<IContributeProjectSettingsMetadata>();

        builder
            .RegisterType<OctopusApprovalsTaskPrecondition>()
            .As<ITaskPrecondition>()
            .InstancePerLifetimeScopeOnly();

        builder
            .RegisterType<OctopusApprovalsServerTaskMessageContributor>()
            .As<Octopus.Core.Model.ServerTasks.IContributeServerTaskStatusMessages>()
            .InstancePerLifetimeScopeOnly();
        
        builder.RegisterType<OctopusApprovalsApprovalService>()
            .As<IOctopusApprovalsApprovalService>()
            .InstancePerLifetimeScopeOnly();
        
        builder.RegisterType<OctopusApprovalsContextBuilder>()
            .As<IItsmContextBuilder<OctopusApprovalsContext>>()
            .InstancePerLifetimeScopeOnly();

        builder.RegisterType<ItsmExecutionAuditLogger>()
            .As<IItsmExecutionAuditLogger>()
            .InstancePerLifetimeScopeOnly();
        
        // This also uses Autofac's default lifetime, giving a new instance per resolution.
        builder.RegisterType<OctopusApprovalsChangeRequestFactory>()
            .As<IChangeRequestFactory<OctopusApprovalsCreateChangeRequest, OctopusApprovalsContext>>();
        
        // The factory is exposed under every interface it implements, not under one named
        // interface.
        builder.RegisterType<OctopusApprovalsChangeServiceFactory>()
            .AsImplementedInterfaces()
            .InstancePerDependency();
        
        // AsSelf is needed because OctopusApprovalsApprovalService takes the concrete descriptor
        // type in its constructor, and registering only the interface would leave that dependency
        // unresolved.
        builder.RegisterType<OctopusApprovalsProviderDescriptor>()
            .AsSelf()
            .As<IItsmProviderDescriptor>()
            .InstancePerLifetimeScope();
        
        builder.RegisterType<ConfiguredApprovalPolicyResolver>()
            .As<IApprovalsConfigurationPolicyRetriever>()
            .InstancePerLifetimeScope();
    }
}
