/*
 * Registers the observability assembly's module and then, in the same builder, its background
 * services, metric producer, scanned handlers, feature toggles and the core services those
 * handlers take. Lifetimes follow role. Command, request and domain-event handlers are made per
 * dependency. Eventual-event and bus-message handlers are shared within a lifetime scope. Shared
 * infrastructure such as caches, the meter and the stream connection managers are single instances
 * for the container's life.
 */
using System.Diagnostics.Metrics;
using Autofac;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using NServiceBus;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Features.DashboardConfiguration;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Core.Grpc.Authentication;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Infrastructure.BackgroundServices;
using Octopus.Core.Infrastructure.OpenTelemetry.MetricProducers;
using Octopus.Core.Infrastructure.ResolutionTracking;
using Octopus.Core.Model.Users;
using Octopus.Core.Persistence.Database;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.FeatureToggles;
using Octopus.Observability;
using Octopus.Observability.Caching;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.Features.LiveStatus;
using Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens;
using Octopus.Observability.Features.Session;
using Octopus.Observability.Features.Telemetry;
using Octopus.Observability.Persistence;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Server.Observability;

/// <summary>
/// Part 008: its ObservabilityModule, then what the module leaves to the start: the background services
/// and the metric producer, the handlers of its commands, requests and events, and the core services they take. The agents' and gateways' streams are the core's recording stand-in.
/// </summary>
static class ObservabilityParts
{
    public static void Register(ContainerBuilder builder)
    {
        // The assembly holding ObservabilityDbContext is the one scanned by every assembly
        // registration below.
        var part = typeof(ObservabilityDbContext).Assembly;

        builder.RegisterModule<ObservabilityModule>();
        // Both background tasks are registered as IPeriodicBackgroundService, so resolving the
        // collection yields each of them, one per lifetime scope.
        builder.RegisterType<CleanupOrphanedManifestBackgroundTask>().As<IPeriodicBackgroundService>().InstancePerLifetimeScope();
        builder.RegisterType<KubernetesLiveStatusUsageCollectorBackgroundTask>().As<IPeriodicBackgroundService>().InstancePerLifetimeScope();
        // The gauge is made in the producer's constructor, so the container makes the producer when it is built.
        builder.RegisterType<KubernetesLiveObjectStatusManifestArtifactDirectorySizeMetricProducer>().As<IMetricProducer>().SingleInstance().AutoActivate();

        // AsClosedTypesOf registers each found type under every closed form of the interface it
        // implements.
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IHandleCommand<,>)).InstancePerDependency();
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IHandleRequest<,>)).InstancePerDependency();
        // The first form of the manifest request hands on to the second's handler.
        builder.RegisterType<GetLiveKubernetesResourceManifestRequestV2Handler>().AsSelf().InstancePerDependency();
        // Per lifetime scope: one handler instance is shared by everything resolved within the
        // same scope.
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IEventuallyHandleEvent<>)).InstancePerLifetimeScope();
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IHandleMessages<>)).InstancePerLifetimeScope();
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IHandleDomainEvent<>)).InstancePerDependency();
        // Every FeatureToggle subclass in this assembly and in the toggle's assembly is registered
        // as its own type.
        builder.RegisterAssemblyTypes(part, typeof(StoreKLOSManifestsInTheDatabaseFeatureToggle).Assembly).AssignableTo<FeatureToggle>().AsSelf().InstancePerLifetimeScope();

        // The core services they take.
        builder.RegisterType<ContainerProvenance>().AsSelf().SingleInstance();
        // Connection strings come from the in-memory provider for every consumer in the container.
        builder.RegisterType<InMemorySqlConnectionStringProvider>().As<ISqlConnectionStringProvider>().SingleInstance();
        builder.RegisterType<DbContextTracker>().AsSelf().SingleInstance();
        // Both caches live in process memory and are shared container-wide, so cached entries do
        // not survive a restart, including those held under IDistributedCache.
        builder.Register(_ => new MemoryCache(new MemoryCacheOptions())).As<IMemoryCache>().SingleInstance();
        builder.Register(_ => new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()))).As<IDistributedCache>().SingleInstance();
        builder.RegisterType<LiveStatusMetricProducer>().AsSelf().SingleInstance();
        // Registered without As, so it is resolved as Meter itself; one meter with this name
        // serves the whole container, and Autofac disposes it with the container.
        builder.Register(_ => new Meter(LiveStatusMetricProducer.MeterName)).SingleInstance();
        builder.RegisterType<ManifestNormalizer>().AsSelf().SingleInstance();
        builder.RegisterType<LoadDashboardConfiguration>().AsSelf().InstancePerLifetimeScope();
        // NodaTime's clock, named in full, is a separate service from Octopus.Time's IClock.
        builder.RegisterInstance(NodaTime.SystemClock.Instance).As<NodaTime.IClock>();
        builder.RegisterType<AppliedManifestProcessor>().AsSelf().SingleInstance();
        builder.RegisterType<GrpcClientCache>().As<IGrpcClientCache>().SingleInstance();
        // Live-status requests are checked by SpaceAccessChecker, one instance per lifetime scope.
        builder.RegisterType<SpaceAccessChecker>().As<IAccessChecker<ViewLiveStatusRequest>>().InstancePerLifetimeScope();
        builder.RegisterType<SystemPrincipal>().As<IOctopusPrincipalInternal>().SingleInstance();
        // The open generic is registered twice, so for each type pair IStreamConnectionManager and
        // IUnaryStreamConnectionManager each get their own single instance, not a shared one.
        builder.RegisterGeneric(typeof(RecordingStreamConnectionManager<,>)).As(typeof(IStreamConnectionManager<,>)).SingleInstance();
        builder.RegisterGeneric(typeof(RecordingStreamConnectionManager<,>)).As(typeof(IUnaryStreamConnectionManager<,>)).SingleInstance();
    }
}
