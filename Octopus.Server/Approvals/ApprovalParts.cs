using System.Reflection;
using Autofac;
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.FeatureToggles;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.OctopusApprovals;
using Octopus.Server.Extensibility.ServiceNowIntegration;

namespace Octopus.Server.Approvals;

/// <summary>
/// The change-approval parts: the ITSM engine and the providers built on it. Their modules carry
/// no [OctopusPlugin] and leave out the approval updaters, the bus handlers, the licence parsers
/// and the toggles; those are registered here from the parts' assemblies.
/// </summary>
static class ApprovalParts
{
    static readonly Assembly[] Assemblies = [typeof(ItsmCoreModule).Assembly, typeof(OctopusApprovalsModule).Assembly, typeof(JiraServiceManagementIntegrationModule).Assembly, typeof(ServiceNowIntegrationModule).Assembly];

    public static void Register(ContainerBuilder builder)
    {
        builder.RegisterModule<ItsmCoreModule>();
        builder.RegisterModule<OctopusApprovalsModule>();
        builder.RegisterModule<JiraServiceManagementIntegrationModule>();
        builder.RegisterModule<ServiceNowIntegrationModule>();

        builder.RegisterAssemblyTypes(Assemblies).AsClosedTypesOf(typeof(IHandleDomainEvent<>)).InstancePerLifetimeScope();
        builder.RegisterAssemblyTypes(Assemblies).AsClosedTypesOf(typeof(IEventuallyHandleEvent<>)).InstancePerLifetimeScope();
        builder.RegisterAssemblyTypes(Assemblies).AssignableTo<TimeLimitedLicenseParser>().As<TimeLimitedLicenseParser>().SingleInstance();
        builder.RegisterAssemblyTypes(Assemblies).AssignableTo<FeatureToggle>().AsSelf().InstancePerLifetimeScope();
        builder.RegisterType<SettingsFeatureToggleSource>().As<IOctopusFeatureToggleSource>().As<IInstanceFeatureToggleSource>().SingleInstance()
            .IfNotRegistered(typeof(IOctopusFeatureToggleSource));
    }
}
