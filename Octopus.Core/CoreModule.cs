/*
 * Registers the core services with Autofac. Documents, settings and key allocation share one
 * in-memory storage instance. The mediator, query executor, transaction and unit-of-work services
 * live one per lifetime scope. The core assembly's own request and command handlers are found by
 * scanning and built fresh for each resolve.
 */
using Autofac;
using Octopus.Core.Features.Approvals;
using Octopus.Core.Features.ExtensionSettings;
using Octopus.Core.Features.Licensing;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Amplitude;
using Octopus.Core.Http;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Events;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;

namespace Octopus.Core;

/// <summary>
/// The core services: the mediator, the document stores kept in memory, and the licence checker
/// (which answers that no licence is installed).
/// </summary>
public class CoreModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // One mediator per lifetime scope, so services resolved in the same scope share it.
        builder.RegisterType<Mediator.Mediator>().As<Server.Extensibility.Mediator.IMediator>().InstancePerLifetimeScope();
        // A single storage instance, also resolved as the key allocator, so every document store,
        // the configuration store and id allocation see the same data.
        builder.RegisterType<InMemoryDocumentStorage>().AsSelf().As<IOctopusKeyAllocator>().SingleInstance();
        // One registration a service: a closed generic first built for one of two services cannot
        // be added again for the other once the host's keyed-service middleware has seen it.
        builder.RegisterGeneric(typeof(InMemoryDocumentStore<,>)).As(typeof(IDocumentStore<,>)).InstancePerDependency();
        builder.RegisterGeneric(typeof(InMemoryDocumentStore<,>)).As(typeof(IReadOnlyDocumentStore<,>)).InstancePerDependency();
        // Singleton over that same storage, so settings written here last as long as the
        // container.
        builder.RegisterType<Configuration.ConfigurationStore>().As<Data.Storage.Configuration.IConfigurationStore>().SingleInstance();
        // Registered as itself and as ITaskLogFactory on one instance, so both resolve to the same
        // in-memory logs, which last as long as the container.
        builder.RegisterType<Diagnostics.TaskLogFactory>().AsSelf().As<Server.Extensibility.HostServices.Diagnostics.ITaskLogFactory>().SingleInstance();
        builder.RegisterType<NoLicenseInstalledLicenseChecker>().As<ILicenseChecker>().SingleInstance();
        builder.RegisterType<InMemoryRelationalStore>().As<IRawRelationalStore>().SingleInstance();
        builder.RegisterType<Persistence.Git.VersionControlledRunbookStore>().AsSelf().SingleInstance();
        // One instance serves as both the converter registry and the serializer settings
        // initializer.
        builder.RegisterType<RelationalStorageSerializationConvertersRegistry>().As<IRelationalStorageSerializationConvertersRegistry>().As<IRelationalStorageSerializerSettingsInitializer>().SingleInstance();
        builder.RegisterType<Model.Variables.VariableTypeRegistry>().As<Model.Variables.IVariableTypeRegistry>().SingleInstance();
        builder.RegisterType<StepPackages.StepPackageRegistry>().As<StepPackages.IStepPackageRegistry>().SingleInstance();
        // One executor per scope serves both the read and write interfaces, so reads and writes
        // within a scope go through the same instance.
        builder.RegisterType<InMemoryQueryExecutor>().As<IOctopusQueryExecutor>().As<IWriteQueryExecutor>().InstancePerLifetimeScope();
        builder.RegisterType<OctopusRelationalStore>().As<IOctopusRelationalStore>().SingleInstance();
        // Scoped, so services in one scope share the transaction.
        builder.RegisterType<OctopusRelationalTransaction>().As<IOctopusRelationalTransaction>().InstancePerLifetimeScope();
        builder.RegisterGeneric(typeof(Persistence.Slugs.SlugProvider<,>)).As(typeof(Persistence.Slugs.ISlugProvider<,>)).InstancePerLifetimeScope();
        builder.RegisterType<StepPackages.StepPackageRegistry>().As<StepPackages.IStepPackageRegistry>().SingleInstance();
        builder.RegisterType<Orchestration.ServerTasks.TaskLogStackFactory>().As<Orchestration.ServerTasks.ITaskLogStackFactory>().InstancePerLifetimeScope();
        builder.RegisterType<Infrastructure.UnitsOfWork.UnitOfWorkExecutor>().As<Infrastructure.UnitsOfWork.IUnitOfWorkExecutor>().InstancePerLifetimeScope();
        // A single instance answers for both plain and encrypted attachments.
        builder.RegisterType<DiskAttachmentStore>().As<IAttachmentStore>().As<Model.Artifacts.IEncryptedAttachmentStore>().SingleInstance();
        // Transient: each resolve gets a new repository.
        builder.RegisterType<Features.Kubernetes.ArgoCD.ArgoCDApplicationRepository>().As<Features.Kubernetes.ArgoCD.IArgoCDApplicationRepository>().InstancePerDependency();
        builder.RegisterType<Orchestration.Artifacts.ArtifactFactory>().As<Orchestration.Artifacts.IArtifactFactory>().InstancePerLifetimeScope();
        builder.RegisterType<Orchestration.Artifacts.ArtifactStore>().As<Orchestration.Artifacts.IArtifactStore>().InstancePerLifetimeScope();
        builder.RegisterType<Orchestration.ServerTasks.ServerTaskFactory>().As<Orchestration.ServerTasks.IServerTaskFactory>().InstancePerLifetimeScope();
        // The event store, raw event store and domain event publisher are each scoped, so services
        // within one scope share each of them.
        builder.RegisterType<EventStore>().As<IEventStore>().InstancePerLifetimeScope();
        builder.RegisterType<RawEventStore>().As<IRawEventStore>().InstancePerLifetimeScope();
        builder.RegisterType<DomainEventPublisher>().As<IDomainEventPublisher>().InstancePerLifetimeScope();
        builder.RegisterType<ProjectSettingsValuesProvider>().As<Server.Extensibility.HostServices.Model.Projects.IProvideProjectSettingsValues>().InstancePerLifetimeScope();
        builder.RegisterType<DeploymentEnvironmentSettingsValuesProvider>().As<Server.Extensibility.HostServices.Model.Environments.IProvideDeploymentEnvironmentSettingsValues>().InstancePerLifetimeScope();
        builder.RegisterType<ApprovalPolicyResolver>().As<IApprovalPolicyResolver>().InstancePerLifetimeScope();
        builder.RegisterType<RecordingAmplitudeAnalyticsService>().As<IAmplitudeAnalyticsService>().SingleInstance();
        builder.RegisterType<HttpClientProxyConfiguration>().AsSelf().SingleInstance();
        builder.RegisterType<Features.AI.AIProxyConfiguration>().As<Server.Extensibility.HostServices.AI.IAIProxyConfiguration>().SingleInstance();

        // The core's own handlers of the requests and commands that the parts send.
        builder.RegisterAssemblyTypes(ThisAssembly).AsClosedTypesOf(typeof(Server.Extensibility.Mediator.IHandleRequest<,>)).InstancePerDependency();
        // Same scan for command handlers; each handler is created anew on every resolve.
        builder.RegisterAssemblyTypes(ThisAssembly).AsClosedTypesOf(typeof(Server.Extensibility.Mediator.IHandleCommand<,>)).InstancePerDependency();
        // The paths are recomputed from the home directory on each read, so making this a
        // singleton does not freeze them.
        builder.RegisterType<Configuration.OctopusPaths>().As<Configuration.IOctopusPaths>().SingleInstance();
        builder.RegisterType<Shared.Configuration.LoggingConfiguration>().As<Shared.Configuration.ILoggingConfiguration>().SingleInstance();
        builder.RegisterType<Packages.PackageConversion.Archives.OctopusArchiveExtractor>().As<Packages.PackageConversion.Archives.IOctopusArchiveExtractor>().SingleInstance();
    }
}
