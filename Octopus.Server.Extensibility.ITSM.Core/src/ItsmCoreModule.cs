/*
 * Registers the core ITSM services with Autofac. Most concrete types are exposed under one
 * interface, with one instance shared per lifetime scope. ModifyProjectCommandValidator is exposed
 * under every interface it implements. The change request resolver is registered as an open
 * generic without a stated lifetime, so Autofac's default of a new instance per resolve applies.
 */
using Autofac;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates;
using Octopus.Server.Extensibility.ITSM.Core.Telemetry;
using Octopus.Server.Extensibility.ITSM.Core.Validation;

namespace Octopus.Server.Extensibility.ITSM.Core;

public class ItsmCoreModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder.RegisterType<ChangeDescriptionGenerator>()
            .As<IChangeDescriptionGenerator>()
            .InstancePerLifetimeScope();

        // ChangeSelector takes an ICanDeployCalculator, and both are scoped, so a selector and the
        // calculator it uses come from the same scope.
        builder.RegisterType<ChangeSelector>()
            .As<IChangeSelector>()
            .InstancePerLifetimeScope();
            
        builder.RegisterType<ModifyProjectCommandValidator>()
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        builder.RegisterType<ItsmAnalytics>()
            .As<IItsmAnalytics>()
            .InstancePerLifetimeScope();

        builder.RegisterType<CanDeployCalculator>()
            .As<ICanDeployCalculator>()
            .InstancePerLifetimeScope();

        builder.RegisterType<ItsmExecutionAuditLogger>()
            .As<IItsmExecutionAuditLogger>()
            .InstancePerLifetimeScope();
            
        builder.RegisterType<ItsmServerTaskStatusMessageGenerator>()
            .As<IServerTaskStatusMessageGenerator>()
            .InstancePerLifetimeScope();

        builder.RegisterType<ApprovalExpiryCalculator>()
            .As<IApprovalExpiryCalculator>()
            .InstancePerLifetimeScope();

        builder.RegisterType<LoggingHttpClientFactory>()
            .As<ILoggingHttpClientFactory>()
            .InstancePerLifetimeScope();
        
        builder.RegisterType<HttpClientLogger>()
            .As<IHttpClientLogger>()
            .InstancePerLifetimeScope();

        builder.RegisterType<DefaultTaskApprovalRefreshRateStrategy>()
            .As<ITaskApprovalRefreshRateStrategy>()
            .InstancePerLifetimeScope();

        // Autofac closes this open generic for whatever two type arguments a consumer asks for, so
        // no per-pair registration is needed.
        builder.RegisterGeneric(typeof(ChangeRequestResolver<,>))
            .As(typeof(IChangeRequestResolver<,>));
    }
}
