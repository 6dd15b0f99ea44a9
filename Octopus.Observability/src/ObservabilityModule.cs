/*
 * Registers the observability services with Autofac: a per-scope database context and the
 * repositories built on it, live status and cache services, and manifest and JSON patch storage.
 * For that storage, a feature toggle chooses between a database store and an attachment store.
 * InstancePerLifetimeScope registrations share one instance within each scope,
 * InstancePerRootLifetimeScope ones share one instance across the container, and registrations
 * with no lifetime get a new instance on each resolve.
 */
using Autofac;
using Octopus.Observability.Caching;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.Features.LiveStatus;
using Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens;
using Octopus.Observability.Features.Session;
using Octopus.Observability.Features.Telemetry;
using Octopus.Observability.Persistence;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Core.Features.Kubernetes;

namespace Octopus.Observability
{
    public class ObservabilityModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<ObservabilityDbContextProvider>().AsSelf().InstancePerLifetimeScope();
            // The context comes from the provider resolved in the same scope, so every repository
            // resolved in one lifetime scope shares a single context instance.
            builder.Register(c => c.Resolve<ObservabilityDbContextProvider>().Get()).AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<ApplicationInstanceRepository>().AsSelf().As<IApplicationInstanceRepository>().InstancePerLifetimeScope();
            // One registration a service (see CoreModule: a closed generic built for one of two services
            // cannot be added again for the other once the host's keyed-service middleware has seen it).
            builder.RegisterGeneric(typeof(DesiredResourceRepository<>)).AsSelf().InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(DesiredResourceRepository<>)).As(typeof(IDesiredResourceRepository<>)).InstancePerLifetimeScope();
            builder.RegisterType<KubernetesDesiredResourceRepository>().AsSelf().As<IKubernetesDesiredResourceRepository>().InstancePerLifetimeScope();
            builder.RegisterType<ArgoCDDesiredResourceRepository>().AsSelf().As<IArgoCDDesiredResourceRepository>().InstancePerLifetimeScope();
            builder.RegisterType<ChildKubernetesMonitoredResourceRepository>().AsSelf().As<IChildKubernetesMonitoredResourceRepository>().InstancePerLifetimeScope();
            builder.RegisterType<AppliedKubernetesMonitoredResourceRepository>().AsSelf().As<IAppliedKubernetesMonitoredResourceRepository>().InstancePerLifetimeScope();

            builder.RegisterType<LiveStatusDashboardDataSource>().As<ILiveStatusDashboardDataSource>().InstancePerLifetimeScope();

            builder.RegisterType<ApplicationInstanceStatusCache>().InstancePerLifetimeScope();

            // Both concrete stores stay registered under their own interfaces so the selector
            // below can resolve either of them.
            builder.RegisterType<AttachmentStoreManifestRepository>().As<IAttachmentStoreManifestRepository>();
            builder.RegisterType<DatabaseManifestRepository>().As<IDatabaseManifestRepository>();

            // The toggle is read each time IManifestRepository is resolved, so a change affects
            // only later resolutions; for example, with the toggle on, a consumer receives the
            // DatabaseManifestRepository.
            builder.Register(c => c.Resolve<StoreKLOSManifestsInTheDatabaseFeatureToggle>().IsEnabled
                    ? (IManifestRepository)c.Resolve<IDatabaseManifestRepository>()
                    : c.Resolve<IAttachmentStoreManifestRepository>())
                .As<IManifestRepository>();

            builder.RegisterType<AttachmentStoreJsonPatchRepository>().As<IAttachmentStoreJsonPatchRepository>();
            builder.RegisterType<DatabaseJsonPatchRepository>().As<IDatabaseJsonPatchRepository>();

            // Reads the same toggle as the manifest selector, so patches and manifests resolved
            // together always come from the same kind of store.
            builder.Register(c => c.Resolve<StoreKLOSManifestsInTheDatabaseFeatureToggle>().IsEnabled
                    ? (IJsonPatchRepository)c.Resolve<IDatabaseJsonPatchRepository>()
                    : c.Resolve<IAttachmentStoreJsonPatchRepository>())
                .As<IJsonPatchRepository>();

            // A single serializer instance is shared for the whole container rather than created
            // per scope.
            builder.RegisterType<EncryptedCacheSerializer>().AsSelf().InstancePerRootLifetimeScope();

            // Open generic over two type arguments; each closed form gets its own single
            // root-scope instance.
            builder.RegisterGeneric(typeof(KubernetesSessionRepository<,>)).As(typeof(IKubernetesSessionRepository<,>)).InstancePerRootLifetimeScope();

            builder.RegisterType<CascadingApplicationInstanceDeleter>().As<ICascadeDeleteApplicationInstances>().InstancePerLifetimeScope();
            builder.RegisterType<ArgoCDLiveResourceDeleter>().As<IArgoCDLiveResourceDeleter>().InstancePerLifetimeScope();

            builder.RegisterType<KubernetesLiveObjectStatusManifestManifestArtifactDirectorySizeRecorder>().As<IKubernetesLiveObjectStatusManifestArtifactDirectorySizeRecorder>().InstancePerRootLifetimeScope();
            // Registered only as its own type, with one instance shared across all lifetime
            // scopes.
            builder.RegisterType<KubernetesMonitorCache>().InstancePerRootLifetimeScope();
        }
    }
}
