/*
 * Drives the Kubernetes live-status features end to end against one shared server fixture. Each
 * test builds its own space, machine, project and environment from Unique ids, so data left behind
 * by other tests in the collection does not get in the way. Requests go in through the mediator,
 * the document stores, the repositories and the in-process service bus. Messages bound for an
 * agent or gateway are read back by connection id from the recording stream connection managers
 * that the container resolves. Handlers that run off the bus are reached by opening a scope with
 * its own task queue and draining it until DispatchNext returns false. Feature toggles are
 * switched on inside a try and cleared in its finally, so later tests see them off again.
 */
using System.Diagnostics.Metrics;
using Autofac;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model.Artifacts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NodaTime;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Features.Kubernetes.ArgoCD.MessageContracts;
using Octopus.Core.Model.Environments;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.MessageContracts.ServiceBus;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Projects.Events;
using Octopus.Core.Model.ServerTasks;
using Newtonsoft.Json.Linq;
using Octopus.Core.Infrastructure.BackgroundServices;
using Octopus.Core.Model.Configuration;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Model.Kubernetes.ArgoCD.Events;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Machines.Endpoints;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Amplitude;
using Octopus.Observability.Features.Telemetry;
using Octopus.Core.Model.Observability;
using Octopus.Core.Persistence;
using Octopus.Observability.Features.Events;
using Octopus.Observability.Features.LiveStatus;
using Octopus.Observability.Features.Session;
using Octopus.Observability.Mappers;
using Octopus.ArgoCD.Gateway.MessageContracts;
using Agent = Octopus.Observability.MessageContracts;
using ClientToServerStream = Octopus.Observability.MessageContracts.ClientToServerStream;
using ServerToClientStream = Octopus.Observability.MessageContracts.ServerToClientStream;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Observability.MessageContracts.Features.Events;
using GetResourceEventsRequest = Octopus.Observability.MessageContracts.Features.Events.GetResourceEventsRequest;
using Gateway = Octopus.ArgoCD.Gateway.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.Server.ServiceBus;
using ApplicationInstanceId = Octopus.Observability.MessageContracts.Features.Kubernetes.ApplicationInstanceId;
using DesiredResourceId = Octopus.Observability.MessageContracts.Features.Kubernetes.DesiredResourceId;
using ManifestId = Octopus.Server.MessageContracts.Features.Kubernetes.ManifestId;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Tests;

/// <summary>
/// The xUnit collection makes these tests run one after another and share the ServerFactory
/// fixture, which the primary constructor receives. Anything stored therefore stays visible to the
/// tests that run later.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part008ObservabilityTests(ServerFactory server)
{
    /// <summary>
    /// A fixed instant, so the reducer tests work out elapsed minutes from a constant rather than
    /// from the clock. A theory row with 6 minutes sets the last update at Now minus 6 minutes.
    /// </summary>
    static readonly Instant Now = Instant.FromUtc(2026, 1, 1, 12, 0);
    static readonly CancellationToken None = CancellationToken.None;
    /// <summary>
    /// xUnit builds a new class instance for each test, so this is resolved again for every test
    /// from the server's provider. Which scope it is depends on how the server registers
    /// ILifetimeScope.
    /// </summary>
    readonly ILifetimeScope scope = server.Services.GetRequiredService<ILifetimeScope>();
    /// <summary>
    /// The mediator is resolved from the shared scope on every access. The toggle tests resolve
    /// their own from a child scope instead.
    /// </summary>
    IMediator Mediator => scope.Resolve<IMediator>();

    /// <summary>
    /// Keeps the prefix and appends the first eight hex characters of a fresh GUID in "N" format,
    /// giving for example "Spaces-3f2a9c1b". Ids made this way do not clash with records from
    /// earlier tests in the shared store.
    /// </summary>
    static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Stores a deployment target whose Kubernetes agent endpoint has its monitor enabled and
    /// registered. It also makes sure the gRPC certificate configuration singleton exists, because
    /// monitor registration returns its thumbprint.
    /// </summary>
    async Task<(SpaceId Space, DeploymentTarget Machine)> KubernetesTarget()
    {
        var space = new SpaceId(Unique("Spaces"));
        var machine = new DeploymentTarget(Unique("Machines"), space, "cluster");
        // The agent version set here is the one the usage collector test later expects to read
        // back under "Agent Version".
        machine.ChangeEndpoint(new KubernetesTentacleEndpoint(new KubernetesAgentDetails { AgentVersion = "2.4.1", KubernetesMonitorEnabled = true, KubernetesMonitorStatus = "Registered" }));
        await scope.Resolve<IDocumentStore<DeploymentTarget, string>>().Add(machine, None);
        var certificates = scope.Resolve<IDocumentStore<GrpcCertificateConfiguration, string>>();
        // The certificate configuration has a single fixed id and the store is shared across
        // tests. Only the first caller adds it; every later caller reuses whatever is already
        // stored, so the thumbprint a test reads back is the stored one.
        if (await certificates.GetOrNullAsync(GrpcCertificateConfiguration.SingletonId, None) == null)
            await certificates.Add(new GrpcCertificateConfiguration("AB12CD34"), None);
        return (space, machine);
    }

    /// <summary>
    /// Builds a minimal YAML manifest in namespace web, with a uid and a status block. The first
    /// test checks that both the uid and the status are removed before the resource is sent to the
    /// monitor. The "apps/v1" apiVersion is what makes the desired resource's group "apps".
    /// </summary>
    static string Manifest(string kind, string name) => $"apiVersion: apps/v1\nkind: {kind}\nmetadata:\n  name: {name}\n  namespace: web\n  uid: 0d9c\nspec:\n  replicas: 1\nstatus:\n  readyReplicas: 1\n";

    /// <summary>A Kubernetes target with its monitor registered, and the project and environment deployed to it.</summary>
    async Task<(SpaceId Space, MachineId Machine, KubernetesMonitorInstallationId Installation, ProjectId Project, DeploymentEnvironmentId Environment)> MonitoredTarget()
    {
        // Only the space document is stored here. The project and environment ids returned at the
        // end are generated but not saved, so a test that needs a Project document (the dashboard
        // test) adds it itself.
        var (space, machine) = await KubernetesTarget();
        await scope.Resolve<IDocumentStore<Space, string>>().Add(new Space(space.Value, space.Value), None);
        var installation = new KubernetesMonitorInstallationId(Guid.NewGuid().ToString());
        // Registering the monitor ties the installation to the machine. QueuedFor later uses the
        // installation id as the connection id when it picks out the messages sent to this
        // monitor.
        await Mediator.Do(new RegisterKubernetesMonitorCommand(space, installation, machine.Id.ToMachineId()), None);
        return (space, machine.Id.ToMachineId(), installation, new ProjectId(Unique("Projects")), new DeploymentEnvironmentId(Unique("Environments")));
    }

    /// <summary>A space with an Argo CD gateway and the application "shop" (in namespace argocd, of Argo CD project "team") it reports, with the manifest and sources given.</summary>
    async Task<(SpaceId Space, ArgoCDGateway Gateway, ArgoCDApplication Application)> ArgoCDApplicationOfAGateway(string manifest, params ArgoCDApplicationSource[] sources)
    {
        // The space is stored so that lookups scoped to it can find the application. The gateway
        // gets its own gRPC client id, and the messages queued for it are later found under
        // StreamConnectionId.FromGrpcClientId of that id.
        var space = new SpaceId(Unique("Spaces"));
        await scope.Resolve<IDocumentStore<Space, string>>().Add(new Space(space.Value, space.Value), None);
        var gateway = new ArgoCDGateway(new ArgoCDGatewayId(Unique("ArgoCDGateways")), space, new GrpcClientId(Unique("client")));
        await scope.Resolve<IDocumentStore<ArgoCDGateway, ArgoCDGatewayId>>().Add(gateway, None);
        // The application gets a fresh Uid each time; the gateway report and the resource reads
        // address it by that Uid. The name "shop", the namespace "argocd" and, below, the project
        // "team" are the values later tests expect to find in the requests queued for the gateway.
        var application = new ArgoCDApplication(new ArgoCDApplicationId(Unique("ArgoCDApplications")), space, gateway.Id, "shop", new KubernetesNamespace("argocd"), Guid.NewGuid(), manifest)
        {
            ProjectName = new ArgoCDProjectName("team"), ApplicationSources = [.. sources]
        };
        await scope.Resolve<IDocumentStore<ArgoCDApplication, ArgoCDApplicationId>>().Add(application, None);
        return (space, gateway, application);
    }

    /// <summary>
    /// Sends one desired resource for the given deployment. The tests rely on every call for the
    /// same space, project, environment and machine landing in the same application instance; the
    /// live-status commands, for example, list web and settings under web's ApplicationInstanceId.
    /// </summary>
    async Task<UpdateDesiredResourceResponse> Deploy(SpaceId space, ProjectId project, DeploymentEnvironmentId environment, MachineId machine, DeploymentId deployment, string kind, string name)
        => await Mediator.Do(new UpdateDesiredResourceCommand(space, project, environment, machine, DateTimeOffset.UtcNow, new ManifestWithSensitiveValues(Manifest(kind, name))) { DeploymentId = deployment }, None);

    /// <summary>
    /// Casts the resolved manager to the recording type and keeps only messages whose connection id
    /// equals the installation id, in the order they were queued. The filter matters because the
    /// recording queue holds what every test on the shared server queued. The cast throws if the
    /// container resolves some other implementation.
    /// </summary>
    IReadOnlyList<ServerToClientStream> QueuedFor(KubernetesMonitorInstallationId installation)
        => ((RecordingStreamConnectionManager<ClientToServerStream, ServerToClientStream>)scope.Resolve<IStreamConnectionManager<ClientToServerStream, ServerToClientStream>>())
            .Queued.Where(q => q.ConnectionId.Value == installation.Value).Select(q => q.Message).ToList();

    [Fact]
    public async Task DesiredResourcesOfADeploymentGoToItsMonitorAndThoseTheNextDeploymentDropsArePrunedWhenItCompletes()
    {
        var (space, machine, installation, project, environment) = await MonitoredTarget();
        var first = new DeploymentId(Unique("Deployments"));
        var second = new DeploymentId(Unique("Deployments"));

        // The first deployment sends web and settings, and the second sends only web. When the
        // second completes, settings is the resource it no longer carries.
        var web = await Deploy(space, project, environment, machine, first, "Deployment", "web");
        await Deploy(space, project, environment, machine, first, "ConfigMap", "settings");
        await Deploy(space, project, environment, machine, second, "Deployment", "web");

        // The result is compared by enum name, because the response carries it as a string value.
        Assert.Equal(nameof(UpdateDesiredResourceResponseResultEnum.ResourceUpdatedAndSentToKubernetesMonitor), web.Result.Value);
        var sent = QueuedFor(installation).Select(m => m.UpdateDesiredResourcesCommand).Where(c => c != null).ToList();
        // One UpdateDesiredResourcesCommand is queued per Deploy call, so three in all. Entries in
        // the queue that carry other commands are skipped by the null filter.
        Assert.Equal(3, sent.Count);
        // The first queued command belongs to the first call, the web Deployment, and holds
        // exactly one desired resource.
        var desired = sent[0].DesiredResources.Single();
        Assert.Equal("web", desired.ResourceDetails.Name);
        Assert.Equal("apps", desired.ResourceDetails.GroupVersionKind.Group);
        // The manifest sent to the monitor must have lost both the status block and the uid that
        // the Manifest helper writes into it.
        Assert.DoesNotContain("status:", desired.Manifest.Value);
        Assert.DoesNotContain("uid:", desired.Manifest.Value);

        // The deployment-completed handling runs off the in-process bus, so it is dispatched here
        // in a scope that has its own task queue.
        await using var own = server.BeginScopeWithOwnTaskQueue();
        var bus = own.Resolve<InProcessServiceBus>();
        bus.Enqueue(new DeploymentEvent(second, DeploymentEventType.Completed, new CorrelationId(Unique("Correlation"))));
        // DispatchNext returns false once nothing is left, so the empty loop keeps going until
        // handlers that enqueue further messages have all been run too.
        while (await bus.DispatchNext(None))
        {
        }

        // After the second deployment completes, only its own web resource is left. settings,
        // which only the first deployment carried, has been pruned.
        var remaining = await own.Resolve<KubernetesDesiredResourceRepository>().List(web.UpdatedResource!.ApplicationInstanceId, None);
        Assert.Equal("web", Assert.Single(remaining).Name.Value);
        Assert.Equal(second, remaining.Single().DeploymentId);
        // The last message queued for the monitor is the prune command, and its version is the
        // completing deployment's id.
        Assert.Equal(second.Value, QueuedFor(installation).Last().PruneOtherVersionsCommand.Version.Value);
    }

    [Fact]
    public async Task ResourcesAnAgentReportsMakeTheLiveStatusOfTheirInstanceAndItsRollup()
    {
        var (space, machine, _, project, environment) = await MonitoredTarget();
        var deployment = new DeploymentId(Unique("Deployments"));
        // Both resources belong to one deployment, so they share an application instance; the
        // reports below address both through web's ApplicationInstanceId.
        var web = (await Deploy(space, project, environment, machine, deployment, "Deployment", "web")).UpdatedResource!;
        var settings = (await Deploy(space, project, environment, machine, deployment, "ConfigMap", "settings")).UpdatedResource!;
        // As the server-task handler does once the deployment's task succeeds.
        await scope.Resolve<ApplicationInstanceRepository>().UpdateDeploymentStatus(web.ApplicationInstanceId, ApplicationInstanceDeploymentStatus.Live, None);

        // Each report gives the same picture: web present, Healthy and InSync; settings missing
        // and OutOfSync; and a pod under web. Only the health code of settings and of the pod
        // changes, to the status passed in.
        async Task Report(StatusCodeResource settingsStatus)
        {
            var present = new PresentMonitoredResourceResource(web.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web"), new GroupVersionKindResource("apps", "v1", "Deployment"),
                new ResourceStatusResource(StatusCodeResource.Healthy, "ready"), new ResourceSyncStatusResource(SyncStatusCodeResource.InSync, ""), new ManifestWithSensitiveValues(Manifest("Deployment", "web"))) { KubernetesNamespace = new KubernetesNamespace("web") };
            var missing = new MissingMonitoredResourceResource(settings.DesiredResourceId, new KubernetesResourceName("settings"), new GroupVersionKindResource("", "v1", "ConfigMap"),
                new ResourceStatusResource(settingsStatus, ""), new ResourceSyncStatusResource(SyncStatusCodeResource.OutOfSync, "")) { KubernetesNamespace = new KubernetesNamespace("web") };
            // The pod names the web resource's id for both of its first two arguments, which makes
            // it a child of the present Deployment.
            var pod = new ChildMonitoredResourceResource(present.ResourceId, present.ResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web-1"), new GroupVersionKindResource("", "v1", "Pod"),
                new ResourceStatusResource(settingsStatus, ""), Manifest("Pod", "web-1")) { KubernetesNamespace = new KubernetesNamespace("web") };
            // The lists are present, child and missing resources in that order. The fourth list is
            // left empty here and in every other call in the file.
            await Mediator.Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [pod], [missing], []), None);
        }

        // The assertions that follow expect the settings resource to be stored as a Missing
        // resource, and the rollup to give Missing over web's Healthy; the reducer theory below
        // gives Missing precedence over Degraded as well.
        await Report(StatusCodeResource.Missing);

        var applied = await scope.Resolve<AppliedKubernetesMonitoredResourceRepository>().List(web.ApplicationInstanceId, None);
        Assert.Equal(HealthStatusCode.Healthy, Assert.IsType<PresentKubernetesMonitoredResource>(applied.Single(r => r.DesiredResourceId == web.DesiredResourceId)).HealthStatus.Code);
        Assert.Equal(HealthStatusCode.Missing, Assert.IsType<MissingKubernetesMonitoredResource>(applied.Single(r => r.DesiredResourceId == settings.DesiredResourceId)).HealthStatus.Code);
        // The rollup request passes null as its last argument, as every rollup and live-status
        // request in the file does.
        var rollup = await Mediator.Request(new GetLiveStatusRollupBffRequest(space, project, environment, null), None);
        Assert.Equal(nameof(ApplicationInstanceLiveStatus.Missing), rollup.Status);

        // With settings and the pod both Degraded the rollup drops from Missing to Degraded, so a
        // second report replaces the status from the first rather than adding to it.
        await Report(StatusCodeResource.Degraded);
        Assert.Equal(nameof(ApplicationInstanceLiveStatus.Degraded), (await Mediator.Request(new GetLiveStatusRollupBffRequest(space, project, environment, null), None)).Status);
        // The second report updates the child resource the first inserted.
        Assert.Equal(HealthStatusCode.Degraded, Assert.Single(await scope.Resolve<ChildKubernetesMonitoredResourceRepository>().List(web.ApplicationInstanceId, None)).HealthStatus!.Code);
        // An environment that has no application instance gives NotSupported rather than Unknown
        // or an error.
        Assert.Equal(nameof(ApplicationInstanceLiveStatus.NotSupported), (await Mediator.Request(new GetLiveStatusRollupBffRequest(space, project, new DeploymentEnvironmentId(Unique("Environments")), null), None)).Status);
    }

    [Fact]
    public async Task TheSpaceDashboardShowsTheStatusAnAgentReportedForTheProjectsItsNameFilterFinds()
    {
        var (space, machine, _, project, environment) = await MonitoredTarget();
        // The two projects are put in different groups. "front_" matches "Storefront_1" only when
        // the underscore is taken literally, while as a LIKE wildcard it would also match
        // "Storefront11". A single group in the result shows the filter is escaped.
        var group = new ProjectGroup(Unique("ProjectGroups"), space, "Web services", "web-services");
        await scope.Resolve<IDocumentStore<ProjectGroup, string>>().Add(group, None);
        var projects = scope.Resolve<IDocumentStore<Project, string>>();
        // Only this project's Id matches the id that the desired resources were deployed under.
        // The other project has no instance at all.
        await projects.Add(new Project(project.Value, "Storefront_1", space) { ProjectGroupId = group.Id }, None);
        var otherGroup = new ProjectGroup(Unique("ProjectGroups"), space, "Shops", "shops");
        await scope.Resolve<IDocumentStore<ProjectGroup, string>>().Add(otherGroup, None);
        await projects.Add(new Project(Unique("Projects"), "Storefront11", space) { ProjectGroupId = otherGroup.Id }, None);
        var web = (await Deploy(space, project, environment, machine, new DeploymentId(Unique("Deployments")), "Deployment", "web")).UpdatedResource!;
        // Without Live the instance stays Waiting, which the reducer theory shows outranks any
        // health code, so the Degraded report would not show on the dashboard.
        await scope.Resolve<ApplicationInstanceRepository>().UpdateDeploymentStatus(web.ApplicationInstanceId, ApplicationInstanceDeploymentStatus.Live, None);
        var present = new PresentMonitoredResourceResource(web.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web"), new GroupVersionKindResource("apps", "v1", "Deployment"),
            new ResourceStatusResource(StatusCodeResource.Degraded, ""), new ResourceSyncStatusResource(SyncStatusCodeResource.InSync, ""), new ManifestWithSensitiveValues(Manifest("Deployment", "web"))) { KubernetesNamespace = new KubernetesNamespace("web") };
        await Mediator.Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [], [], []), None);

        // The filter's underscore is a character to find, not LIKE's any one character: the other group is not shown.
        var dashboard = await Mediator.Request(new GetProjectsDashboardLiveStatusBffRequest(space, "front_"), None);

        // LiveStatusAvailableForSpace is expected to be true for this space, since its only
        // Kubernetes target has a monitor registered; the next assertion expects no target to be
        // counted as lacking live-status capabilities.
        Assert.True(dashboard.LiveStatusAvailableForSpace);
        Assert.False(dashboard.HasKubernetesTargetsWithoutLiveStatusCapabilities);
        // Both Single calls check for exactly one project group holding exactly one project, which
        // is what proves the escaped filter.
        var shown = Assert.Single(Assert.Single(dashboard.ProjectGroups).Projects);
        Assert.Equal(project, shown.ProjectId);
        var status = Assert.Single(shown.Environments);
        Assert.Equal(environment, status.EnvironmentId);
        Assert.Equal(nameof(ApplicationInstanceLiveStatus.Degraded), status.Status);
    }

    [Fact]
    public async Task DeletingAProjectRemovesItsInstancesWithTheirResourcesAndLeavesAnotherProjectsInstance()
    {
        var (space, machine, _, project, environment) = await MonitoredTarget();
        var other = new ProjectId(Unique("Projects"));
        var deployment = new DeploymentId(Unique("Deployments"));
        var web = (await Deploy(space, project, environment, machine, deployment, "Deployment", "web")).UpdatedResource!;
        // The other project is deployed to the same environment and machine but gets an instance
        // of its own. It must survive the deletion with its desired resource intact.
        var kept = (await Deploy(space, other, environment, machine, new DeploymentId(Unique("Deployments")), "Deployment", "web")).UpdatedResource!;
        var present = new PresentMonitoredResourceResource(web.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web"), new GroupVersionKindResource("apps", "v1", "Deployment"),
            new ResourceStatusResource(StatusCodeResource.Healthy, "ready"), new ResourceSyncStatusResource(SyncStatusCodeResource.InSync, ""), new ManifestWithSensitiveValues(Manifest("Deployment", "web"))) { KubernetesNamespace = new KubernetesNamespace("web") };
        await Mediator.Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [], [], []), None);

        // The domain event is published directly, with a Project object built in memory and never
        // stored. Only its id, name and space are set, and the handlers get no more than that to
        // work from.
        await scope.Resolve<IDomainEventPublisher>().Publish(new ProjectDeletedDomainEvent(new Project(project.Value, "shop", space)), None);

        // The results are read through repositories resolved from a child scope that is opened
        // after the event has been published.
        await using var after = scope.BeginLifetimeScope();
        var instances = after.Resolve<ApplicationInstanceRepository>();
        // TryGet returns null once the deleted project's instance is gone. Its applied and desired
        // resources, checked next, must be gone as well.
        Assert.Null(await instances.TryGet(space, project, environment, null, None));
        Assert.Empty(await after.Resolve<AppliedKubernetesMonitoredResourceRepository>().List(web.ApplicationInstanceId, None));
        Assert.Empty(await after.Resolve<KubernetesDesiredResourceRepository>().List(web.ApplicationInstanceId, None));
        Assert.Equal(kept.ApplicationInstanceId, (await instances.TryGet(space, other, environment, null, None))!.Id);
        Assert.Single(await after.Resolve<KubernetesDesiredResourceRepository>().List(kept.ApplicationInstanceId, None));
    }

    [Fact]
    public async Task AnInstanceIsLiveOnceItsDeploymentsTaskSucceeds()
    {
        var (space, machine, _, project, environment) = await MonitoredTarget();
        var web = (await Deploy(space, project, environment, machine, new DeploymentId(Unique("Deployments")), "Deployment", "web")).UpdatedResource!;
        var correlation = new CorrelationId(Unique("Correlation"));
        // The task carries the correlation id and the space, project and environment of the
        // instance. It starts as Executing, so the success message below is a change of state.
        await scope.Resolve<IDocumentStore<ServerTask, string>>().Add(new ServerTask(Unique("ServerTasks"), "Deploy", new JObject(), DateTimeOffset.UtcNow)
        {
            SpaceId = space, ProjectId = project, EnvironmentId = environment, CorrelationId = correlation, State = ServerTaskState.Executing
        }, None);

        // Task-state updates are handled off the bus, so the command is dispatched in a scope with
        // its own task queue and drained until nothing is left.
        await using var own = server.BeginScopeWithOwnTaskQueue();
        var bus = own.Resolve<InProcessServiceBus>();
        // Only the correlation id and the new state are sent. The assertions below expect the task
        // to be found through that correlation id and the instance of its project and environment
        // to become Live.
        bus.Enqueue(new UpdateTaskStateCommand(correlation, TaskState.Success));
        while (await bus.DispatchNext(None))
        {
        }

        await using var after = scope.BeginLifetimeScope();
        var instance = await after.Resolve<ApplicationInstanceRepository>().TryGet(space, project, environment, null, None);
        Assert.Equal(web.ApplicationInstanceId, instance!.Id);
        Assert.Equal(ApplicationInstanceDeploymentStatus.Live, instance.DeploymentStatus);
    }

    [Fact]
    public async Task ADeploymentQueuedWithAnArgoCDStepGetsItsInstanceAndOneWithoutDoesNot()
    {
        var space = new SpaceId(Unique("Spaces"));
        // The environment is stored because the deployment command names it. Both projects below
        // deploy to this one environment.
        var environment = new DeploymentEnvironmentBase(Unique("Environments"), "Production");
        await scope.Resolve<IDocumentStore<DeploymentEnvironmentBase, string>>().Add(environment, None);
        // Stores a project, its deployment process, a release that snapshots the process, and then
        // queues a deployment. Each process has one enabled action of the type given, plus a
        // disabled Argo CD image-update action. The script project therefore has an Argo CD action
        // in its process, but a disabled one, and must still get no instance.
        async Task<ProjectId> Queue(string actionType)
        {
            var project = new Project(Unique("Projects"), Unique("shop"), space);
            await scope.Resolve<IDocumentStore<Project, string>>().Add(project, None);
            var process = new DeploymentProcess(Unique("DeploymentProcess"), space, project.Id.ToProjectId())
            {
                Steps = [new DeploymentStep { Name = "Update", Actions = [new DeploymentAction { Name = "Update", ActionType = actionType }, new DeploymentAction { Name = "Off", ActionType = ArgoCDActionNames.UpdateArgoCDAppImages, IsDisabled = true }] }]
            };
            await scope.Resolve<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>().Add(process, None);
            // The release points at the process id as its snapshot, so the deployment reads the
            // steps stored just above.
            var release = new Release(new ReleaseId(Unique("Releases")), "1.0.0", project.Id.ToProjectId()) { ProjectDeploymentProcessSnapshotId = process.Id };
            await scope.Resolve<IDocumentStore<Release, ReleaseId>>().Add(release, None);
            await Mediator.Do(new CreateDeploymentCommand { ReleaseId = release.Id, EnvironmentId = environment.Id.ToDeploymentEnvironmentId() }, None);
            return project.Id.ToProjectId();
        }
        var argo = await Queue(ArgoCDActionNames.UpdateArgoCDApplicationImageTags);
        var script = await Queue("Octopus.Script");

        await using var own = server.BeginScopeWithOwnTaskQueue();
        // One pass of the server task queue picks up the two queued deployments. Whatever that
        // pass puts on the bus is then drained by the loop that follows.
        await own.Resolve<Octopus.Server.Tasks.ServerTaskQueue>().RunPass(None);
        var bus = own.Resolve<InProcessServiceBus>();
        while (await bus.DispatchNext(None))
        {
        }

        var instances = own.Resolve<ApplicationInstanceRepository>();
        // Only the project whose enabled action is an Argo CD type gets an application instance;
        // the script project gets none.
        Assert.NotNull(await instances.TryGet(space, argo, environment.Id.ToDeploymentEnvironmentId(), null, None));
        Assert.Null(await instances.TryGet(space, script, environment.Id.ToDeploymentEnvironmentId(), null, None));
    }

    [Fact]
    public async Task TheUsageCollectorPostsTheFiguresOfALiveInstanceOnItsTargetAndSkipsOneStillWaiting()
    {
        var (space, machine, _, project, environment) = await MonitoredTarget();
        // The deployment is stored so the usage collector can report its release id. The second,
        // waiting deployment below has no Deployment document.
        var deployment = new Deployment(new DeploymentId(Unique("Deployments")), "Deploy", project, new ReleaseId(Unique("Releases")), environment, Unique("ServerTasks"));
        await scope.Resolve<IDocumentStore<Deployment, DeploymentId>>().Add(deployment, None);
        var web = (await Deploy(space, project, environment, machine, deployment.Id, "Deployment", "web")).UpdatedResource!;
        var waiting = new DeploymentId(Unique("Deployments"));
        // A second project on the same machine gets its own instance, which is never marked Live.
        // The collector must leave it out.
        await Deploy(space, new ProjectId(Unique("Projects")), environment, machine, waiting, "Deployment", "web");
        await scope.Resolve<ApplicationInstanceRepository>().UpdateDeploymentStatus(web.ApplicationInstanceId, ApplicationInstanceDeploymentStatus.Live, None);
        var present = new PresentMonitoredResourceResource(web.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web"), new GroupVersionKindResource("apps", "v1", "Deployment"),
            new ResourceStatusResource(StatusCodeResource.Healthy, "ready"), new ResourceSyncStatusResource(SyncStatusCodeResource.InSync, ""), new ManifestWithSensitiveValues(Manifest("Deployment", "web"))) { KubernetesNamespace = new KubernetesNamespace("web") };
        var pod = new ChildMonitoredResourceResource(present.ResourceId, present.ResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web-1"), new GroupVersionKindResource("", "v1", "Pod"),
            new ResourceStatusResource(StatusCodeResource.Healthy, ""), Manifest("Pod", "web-1")) { KubernetesNamespace = new KubernetesNamespace("web") };
        // One present resource and one child pod give "2" as the Applied Resource Count. The pod's
        // link to its parent gives "1" as the Resource Relationship Count.
        await Mediator.Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [pod], [], []), None);

        await using var run = scope.BeginLifetimeScope();
        // Every periodic background service is resolved and exactly one usage collector is picked
        // out; Single throws if there are none or several. DoWork is called directly instead of
        // waiting for its schedule.
        await run.Resolve<IEnumerable<IPeriodicBackgroundService>>().OfType<KubernetesLiveStatusUsageCollectorBackgroundTask>().Single().DoWork(None);

        // The analytics service is resolved as the recording type, whose Posted list keeps each
        // event sent. The cast throws if any other implementation is registered.
        var posted = ((RecordingAmplitudeAnalyticsService)scope.Resolve<IAmplitudeAnalyticsService>()).Posted;
        // Events are matched on their "Deployment Id" property. No event may carry the waiting
        // deployment's id, and exactly one must carry the live one's.
        Assert.DoesNotContain(posted, e => e.EventProperties.GetValueOrDefault("Deployment Id") == waiting.Value);
        var figures = Assert.Single(posted, e => e.EventProperties.GetValueOrDefault("Deployment Id") == deployment.Id.Value).EventProperties;
        Assert.Equal(nameof(ApplicationInstanceLiveStatus.Healthy), figures["Deployment Health"]);
        Assert.Equal("1", figures["Resource Relationship Count"]);
        Assert.Equal("2", figures["Applied Resource Count"]);
        Assert.Equal(deployment.ReleaseId.Value, figures["Release Id"]);
        Assert.Equal(machine.Value, figures["Machine Id"]);
        // The machine type is expected to be "KubernetesAgent" for this target, and the agent
        // version is the one set on its endpoint in KubernetesTarget.
        Assert.Equal("KubernetesAgent", figures["Deployment Machine Type"]);
        Assert.Equal("2.4.1", figures["Agent Version"]);
    }

    [Fact]
    public async Task AnArgoCDApplicationsResourcesBecomeTheDesiredResourcesOfTheInstancesItIsScopedTo()
    {
        var space = new SpaceId(Unique("Spaces"));
        var project = new ProjectId(Unique("Projects"));
        var environment = new DeploymentEnvironmentId(Unique("Environments"));
        // Builds a status block that lists one apps/v1 Deployment in namespace web for each name
        // given. These listed resources become the desired resources of the instance.
        string Status(params string[] names) => "status:\n  resources:\n" + string.Concat(names.Select(n => $"  - group: apps\n    version: v1\n    kind: Deployment\n    namespace: web\n    name: {n}\n"));
        var application = new ArgoCDApplication(new ArgoCDApplicationId(Unique("ArgoCDApplications")), space, new ArgoCDGatewayId(Unique("ArgoCDGateways")), "shop", new KubernetesNamespace("argocd"), Guid.NewGuid(), Status("web", "worker"))
        {
            // The first source scopes the application to the project and environment; the second
            // has no scope at all. The assertions only look at the instance of the scoped pair.
            ApplicationSources = [new ArgoCDApplicationSource(project, environment, null), new ArgoCDApplicationSource(null, null, null)]
        };
        var applications = scope.Resolve<IDocumentStore<ArgoCDApplication, ArgoCDApplicationId>>();
        await applications.Add(application, None);

        await using var own = server.BeginScopeWithOwnTaskQueue();
        var bus = own.Resolve<InProcessServiceBus>();
        // Enqueues the application-modified event and drains the bus, so each change to the
        // application is fully handled before the next assertions run.
        async Task Changed()
        {
            bus.Enqueue(new ArgoCDApplicationModifiedEventV1(space, application.Id));
            while (await bus.DispatchNext(None))
            {
            }
        }

        await Changed();
        var instance = await own.Resolve<ApplicationInstanceRepository>().TryGet(space, project, environment, null, None);
        Assert.NotNull(instance);
        var desired = own.Resolve<IArgoCDDesiredResourceRepository>();
        // The names are sorted before they are compared, so the order the repository lists them in
        // does not matter.
        Assert.Equal(["web", "worker"], (await desired.List(instance.Id, None)).Select(r => r.Name.Value).Order());

        // The stored manifest is replaced by one that lists only web. After the next change event,
        // worker must be gone from the instance's desired resources.
        application.Manifest = Status("web");
        await applications.Update(application, None);
        await Changed();
        Assert.Equal("web", Assert.Single(await desired.List(instance.Id, None)).Name.Value);
    }

    [Fact]
    public async Task AnAgentsReportOverGrpcIsMappedWithTheStatusesItSendsAndMakesTheLiveStatusOfItsMachine()
    {
        var (space, machine, _, project, environment) = await MonitoredTarget();
        var web = (await Deploy(space, project, environment, machine, new DeploymentId(Unique("Deployments")), "Deployment", "web")).UpdatedResource!;
        await scope.Resolve<ApplicationInstanceRepository>().UpdateDeploymentStatus(web.ApplicationInstanceId, ApplicationInstanceDeploymentStatus.Live, None);
        // The request is built from the agent's gRPC contract types, in which ids travel as
        // strings: the instance and the desired resource as GUID strings, and the cluster as the
        // machine id.
        var request = new Agent.UpdateMonitoredResourcesRequest
        {
            ApplicationInstanceId = new Agent.ApplicationInstanceId { Value = web.ApplicationInstanceId.Value.ToString() },
            ClusterId = new Agent.ClusterId { Value = machine.Value },
            PresentMonitoredResources =
            {
                new Agent.PresentMonitoredResource
                {
                    // The desired resource id ties the reported resource to the web resource
                    // deployed above; the status is Progressing and the sync status Outofsync.
                    DesiredResourceId = new Agent.DesiredResourceId { Value = web.DesiredResourceId.Value.ToString() },
                    ResourceUuid = new Agent.UUID { Value = Guid.NewGuid().ToString() },
                    ResourceDetails = new Agent.ResourceDetails { Name = "web", KubernetesNamespace = "web", GroupVersionKind = new Agent.GroupVersionKind { Group = "apps", Version = "v1", Kind = "Deployment" } },
                    ResourceStatus = new Agent.ResourceStatus { ResourceStatusCode = Agent.ResourceStatusCode.Progressing, Message = "rolling out" },
                    ResourceSyncStatus = new Agent.SyncStatus { SyncStatusCode = Agent.SyncStatusCode.Outofsync },
                    Manifest = new Agent.YamlManifest { Value = Manifest("Deployment", "web") }
                }
            }
        };

        // The mapper turns the gRPC request into the mediator command. The assertions then check
        // that Progressing and Outofsync come through as HealthStatusCode.Progressing and
        // SyncStatusCode.OutOfSync.
        await Mediator.Do(LiveStatusServiceMapper.MapCommand(request), None);

        var applied = Assert.IsType<PresentKubernetesMonitoredResource>(Assert.Single(await scope.Resolve<AppliedKubernetesMonitoredResourceRepository>().List(web.ApplicationInstanceId, None)));
        Assert.Equal(HealthStatusCode.Progressing, applied.HealthStatus!.Code);
        Assert.Equal(SyncStatusCode.OutOfSync, applied.SyncStatus!.Code);

        // The live status is grouped by machine. A single machine status is expected, carrying the
        // reported resource, its health status and its message.
        var live = await Mediator.Request(new GetLiveStatusRequest(space, project, environment, null), None);
        var onMachine = Assert.Single(live.MachineStatuses);
        Assert.Equal(machine, onMachine.MachineId);
        Assert.Equal(nameof(ApplicationInstanceLiveStatus.Progressing), onMachine.Status);
        var resource = Assert.Single(onMachine.Resources);
        Assert.Equal(("web", "Progressing", "rolling out"), (resource.Name.Value, resource.HealthStatus.Value, resource.HealthStatusMessage));
        Assert.Equal(ResourceSourceType.KubernetesMonitor, resource.SourceType);
        Assert.Equal(nameof(ApplicationInstanceLiveStatus.Progressing), live.Summary.Status);
        // The response is expected to be a GetArgoCDLiveStatusResponse even though no Argo CD
        // application is involved. Its list of Argo CD instance statuses stays empty.
        Assert.Empty(Assert.IsType<GetArgoCDLiveStatusResponse>(live).ArgoCDInstanceStatuses);
        // With SummaryOnly set, the per-machine statuses are left out of the response.
        Assert.Empty((await Mediator.Request(new GetLiveStatusRequest(space, project, environment, null) { SummaryOnly = true }, None)).MachineStatuses);
    }

    [Fact]
    public async Task AnAgentsSyncOverGrpcAnswersTheResourceWhoseStateDiffers()
    {
        var (space, machine, _, project, environment) = await MonitoredTarget();
        var web = (await Deploy(space, project, environment, machine, new DeploymentId(Unique("Deployments")), "Deployment", "web")).UpdatedResource!;
        // A second deployment id for the same project, environment and machine still lands in the
        // same instance, so the sync below can name settings under web's instance id.
        var settings = (await Deploy(space, project, environment, machine, new DeploymentId(Unique("Deployments")), "ConfigMap", "settings")).UpdatedResource!;
        var present = new PresentMonitoredResourceResource(web.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web"), new GroupVersionKindResource("apps", "v1", "Deployment"),
            new ResourceStatusResource(StatusCodeResource.Healthy, ""), new ResourceSyncStatusResource(SyncStatusCodeResource.InSync, ""), new ManifestWithSensitiveValues(Manifest("Deployment", "web"))) { KubernetesNamespace = new KubernetesNamespace("web") };
        await Mediator.Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [], [], []), None);

        // The agent says it lacks web and knows nothing of settings. The server has web stored as
        // present and has nothing applied for settings.
        var sync = new Agent.SyncMonitoredResourcesRequest
        {
            ApplicationInstanceId = new Agent.ApplicationInstanceId { Value = web.ApplicationInstanceId.Value.ToString() },
            ClusterId = new Agent.ClusterId { Value = machine.Value },
            MissingDesiredResourceIds = { new Agent.DesiredResourceId { Value = web.DesiredResourceId.Value.ToString() } },
            UnknownDesiredResourceIds = { new Agent.DesiredResourceId { Value = settings.DesiredResourceId.Value.ToString() } }
        };
        var answer = await Mediator.Do(LiveStatusServiceMapper.MapCommand(sync), None);

        // Each answer pairs what the agent expected with what the server holds. For web that is
        // "Missing" against "Present"; for settings it is "Unknown" against null, since the server
        // has no applied resource for it. The answers come in the order the agent listed them.
        Assert.Equal([(web.DesiredResourceId, "Missing", "Present"), (settings.DesiredResourceId, "Unknown", null)],
            answer.MissingAppliedResources.Select(r => (r.DesiredResourceId, r.ExpectedType, r.ActualType)));
    }

    [Fact]
    public async Task AnAgentsReportStoresItsManifestInTheDatabaseWhileManifestsAreKeptThere()
    {
        // The toggle is read from a process-wide environment variable, in which "__" stands for
        // the configuration path separator. It is cleared in the finally so that later tests in
        // the collection run with it off.
        const string toggle = "OCTOPUS__FeatureToggles__StoreKLOSManifestsInTheDatabaseFeatureToggle";
        var (space, machine, _, project, environment) = await MonitoredTarget();
        var web = (await Deploy(space, project, environment, machine, new DeploymentId(Unique("Deployments")), "Deployment", "web")).UpdatedResource!;
        var present = new PresentMonitoredResourceResource(web.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web"), new GroupVersionKindResource("apps", "v1", "Deployment"),
            new ResourceStatusResource(StatusCodeResource.Healthy, ""), new ResourceSyncStatusResource(SyncStatusCodeResource.OutOfSync, "") { JsonPatch = new JsonPatchWithSensitiveValues("[{\"op\":\"replace\",\"path\":\"/spec/replicas\",\"value\":1}]") },
            new ManifestWithSensitiveValues(Manifest("Deployment", "web"))) { KubernetesNamespace = new KubernetesNamespace("web") };
        // A child scope is opened after the variable is set, so the services resolved in it are
        // created after the toggle has been switched on.
        try
        {
            Environment.SetEnvironmentVariable(toggle, "true");
            await using var run = scope.BeginLifetimeScope();
            // The same report is sent twice. Single below then checks that the second report
            // updated the applied resource rather than adding another one.
            await run.Resolve<IMediator>().Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [], [], []), None);
            await run.Resolve<IMediator>().Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [], [], []), None);
            var applied = Assert.IsType<PresentKubernetesMonitoredResource>(Assert.Single(await run.Resolve<AppliedKubernetesMonitoredResourceRepository>().List(web.ApplicationInstanceId, None)));
            var context = run.Resolve<ObservabilityDbContext>();
            // With the toggle on, the applied resource holds a manifest id and a JSON-patch id.
            // The rows behind those ids are read straight from the EF Core context.
            Assert.Contains("name: web", context.KubernetesManifests.Single(m => m.Id == applied.ManifestId).Manifest.Value);
            Assert.Contains("/spec/replicas", context.KubernetesJsonPatches.Single(p => p.Id == applied.JsonPatchId).JsonPatch.Value);
        }
        finally
        {
            Environment.SetEnvironmentVariable(toggle, null);
        }
    }

    [Fact]
    public async Task AResourcesDetailAndManifestsAreMaskedWithItsDeploymentsSensitiveValuesAndDiffedByItsPatch()
    {
        var (space, machine, _, project, environment) = await MonitoredTarget();
        var deployment = new DeploymentId(Unique("Deployments"));
        var web = (await Deploy(space, project, environment, machine, deployment, "Deployment", "web")).UpdatedResource!;
        // Sensitive values are stored against the deployment. Everything read back for resources
        // of that deployment is expected to have "s3cret" replaced by asterisks.
        await scope.Resolve<IDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId>>()
            .Add(new KubernetesDeploymentSensitiveValues(new KubernetesExecutionSensitiveValuesId(Unique("Sensitive")), deployment, new SensitiveStringArray(["s3cret"])), None);
        // The live manifest carries the secret in a label and in the spec, and has 3 replicas. The
        // patch below sets replicas to 1, so the desired side differs from the live side on that
        // one line.
        var live = "apiVersion: apps/v1\nkind: Deployment\nmetadata:\n  name: web\n  namespace: web\n  creationTimestamp: 2026-01-01T12:00:00Z\n  labels:\n    token: s3cret\nspec:\n  replicas: 3\n  password: s3cret\n";
        var present = new PresentMonitoredResourceResource(web.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web"), new GroupVersionKindResource("apps", "v1", "Deployment"),
            new ResourceStatusResource(StatusCodeResource.Healthy, ""), new ResourceSyncStatusResource(SyncStatusCodeResource.OutOfSync, "") { JsonPatch = new JsonPatchWithSensitiveValues("[{\"op\":\"replace\",\"path\":\"/spec/replicas\",\"value\":1}]") },
            new ManifestWithSensitiveValues(live)) { KubernetesNamespace = new KubernetesNamespace("web") };
        var pod = new ChildMonitoredResourceResource(present.ResourceId, present.ResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web-1"), new GroupVersionKindResource("", "v1", "Pod"),
            new ResourceStatusResource(StatusCodeResource.Healthy, ""), "apiVersion: v1\nkind: Pod\nmetadata:\n  name: web-1\n  creationTimestamp: 2026-01-01T12:00:00Z\nspec:\n  containers:\n  - name: app\n") { KubernetesNamespace = new KubernetesNamespace("web") };
        await Mediator.Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [pod], [], []), None);

        // The detail is read by the machine's resource-source id and the desired resource id. The
        // label value is masked to eight asterisks, and the pod child's summary lists its single
        // container, "app".
        var detail = (await Mediator.Request(new GetLiveKubernetesResourceRequest(space, project, environment, machine.ToResourceSourceId(), web.DesiredResourceId.Value.ToString()), None)).Resource;
        Assert.Equal("web", detail.Name.Value);
        Assert.Equal("********", detail.ManifestSummary!.Labels["token"]);
        var child = Assert.IsType<PodManifestSummaryResource>(Assert.Single(detail.Children).ManifestSummary);
        Assert.Equal("app", Assert.Single(child.Containers));

        // The V2 manifest request returns the live manifest, the desired manifest and a diff
        // between them. The desired manifest shows replicas 1, which is the patched value.
        var manifests = await Mediator.Request(new GetLiveKubernetesResourceManifestRequestV2(space, project, environment, machine.ToResourceSourceId(), web.DesiredResourceId.Value.ToString()), None);
        Assert.DoesNotContain("s3cret", manifests.LiveManifest);
        Assert.Contains("password: ********", manifests.LiveManifest);
        Assert.Contains("replicas: 1", manifests.DesiredManifest);
        // The diff lines carry a "-" or "+" in front of the two-space YAML indent: "-  replicas:
        // 3" on the live side and "+  replicas: 1" on the desired side.
        Assert.Contains("-  replicas: 3", manifests.Diff!.Diff);
        Assert.Contains("+  replicas: 1", manifests.Diff.Diff);
        // The diff text and both of its sides are joined into one string, and the secret must not
        // appear anywhere in it.
        Assert.DoesNotContain("s3cret", manifests.Diff.Diff + manifests.Diff.Left + manifests.Diff.Right);
        // The pod is looked up by its monitored resource id, not by a desired resource id. It has
        // a live manifest but no desired manifest, because it was never deployed as a desired
        // resource.
        var podManifest = await Mediator.Request(new GetLiveKubernetesResourceManifestRequest(space, project, environment, machine.ToResourceSourceId(), pod.ResourceId.Value.ToString()), None);
        Assert.Contains("name: web-1", podManifest.LiveManifest);
        Assert.Null(podManifest.DesiredManifest);
    }

    [Fact]
    public async Task AGatewaysReportOfAnArgoCDApplicationGivesItsDesiredResourcesTheirStatus()
    {
        var project = new ProjectId(Unique("Projects"));
        var environment = new DeploymentEnvironmentId(Unique("Environments"));
        // The application's status lists web and worker, and the single source scopes the
        // application to this project and environment.
        var manifest = "status:\n  resources:\n" + string.Concat(new[] { "web", "worker" }.Select(n => $"  - group: apps\n    version: v1\n    kind: Deployment\n    namespace: web\n    name: {n}\n"));
        var (space, gateway, application) = await ArgoCDApplicationOfAGateway(manifest, new ArgoCDApplicationSource(project, environment, null));
        await using var own = server.BeginScopeWithOwnTaskQueue();
        var bus = own.Resolve<InProcessServiceBus>();
        // Handling the modified event creates the instance and its desired resources, so the
        // gateway report below has something to match.
        bus.Enqueue(new ArgoCDApplicationModifiedEventV1(space, application.Id));
        while (await bus.DispatchNext(None))
        {
        }

        // The gateway reports only web, as Healthy and InSync, and addresses the application by
        // its Uid.
        var report = new WatchApplicationResourcesResponse
        {
            Results = new ApplicationResources
            {
                ApplicationUid = new ApplicationUid { Value = application.Uid.ToString() },
                PresentResources = { new PresentApplicationResource { ResourceUid = Guid.NewGuid().ToString(), Name = "web", KubernetesNamespace = "web", Group = "apps", Version = "v1", Kind = "Deployment", ResourceStatusCode = "Healthy", ResourceSyncStatusCode = "InSync" } }
            }
        };
        // The report is mapped under the gateway's gRPC client id, which links it to the gateway
        // and so to its applications.
        await Mediator.Do(UpdateArgoCDLiveStatusResourcesCommandMapper.MapCommand(gateway.GrpcClientId, report), None);

        var instance = (await own.Resolve<ApplicationInstanceRepository>().TryGet(space, project, environment, null, None))!;
        var applied = await own.Resolve<AppliedKubernetesMonitoredResourceRepository>().List(instance.Id, None);
        // Two applied resources are expected: web as Present and Healthy, and worker, which was
        // not reported, as Unknown with an Unknown health code.
        Assert.Equal(2, applied.Count);
        Assert.Equal(HealthStatusCode.Healthy, Assert.IsType<PresentKubernetesMonitoredResource>(Assert.Single(applied, r => r is PresentKubernetesMonitoredResource)).HealthStatus!.Code);
        Assert.Equal(HealthStatusCode.Unknown, Assert.IsType<UnknownKubernetesMonitoredResource>(Assert.Single(applied, r => r is UnknownKubernetesMonitoredResource)).HealthStatus!.Code);
        // The same report under a client id that no gateway has is expected to throw
        // EntityNotFoundException.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Mediator.Do(UpdateArgoCDLiveStatusResourcesCommandMapper.MapCommand(new GrpcClientId(Unique("client")), report), None));

        // The application forms a single root resource of kind "Application" under the gateway's
        // instance id, with the two desired resources as its children. No machine status is
        // expected.
        var live = Assert.IsType<GetArgoCDLiveStatusResponse>(await Mediator.Request(new GetLiveStatusRequest(space, project, environment, null), None));
        var argo = Assert.Single(live.ArgoCDInstanceStatuses);
        Assert.Equal(gateway.Id, argo.InstanceId);
        var root = Assert.Single(argo.Resources);
        Assert.Equal(("shop", "Application"), (root.Name.Value, root.Kind));
        Assert.Equal(["web", "worker"], root.Children.Select(c => c.Name.Value).Order());
        Assert.Empty(live.MachineStatuses);
        // Here the queue is filtered on the raw gRPC client id, while the unary managers below are
        // filtered on StreamConnectionId.FromGrpcClientId. The watch request queued to the gateway
        // must ask for exactly one application, this one.
        var watch = ((RecordingStreamConnectionManager<WatchApplicationResourcesResponse, WatchApplicationResourcesRequest>)scope.Resolve<IStreamConnectionManager<WatchApplicationResourcesResponse, WatchApplicationResourcesRequest>>())
            .Queued.Last(q => q.ConnectionId.Value == gateway.GrpcClientId.Value).Message;
        Assert.Equal(application.Uid.ToString(), Assert.Single(watch.Query).ApplicationUid.Value);

        // A resource's detail and manifests are asked of the gateway, which has no stream open.
        var web = Assert.IsType<PresentKubernetesMonitoredResource>(Assert.Single(applied, r => r is PresentKubernetesMonitoredResource));
        // The detail comes back with its name but without a manifest summary.
        var detail = (await Mediator.Request(new GetLiveArgoCDResourceRequest(space, project, environment, application.Id.ToResourceSourceId(), web.DesiredResourceId.Value.ToString()), None)).Resource;
        Assert.Equal(("web", null), (detail.Name.Value, detail.ManifestSummary));
        // Asking for the manifest is refused with a DomainException whose message names the Argo
        // CD gateway. The request is still queued on the gateway's unary manager, where it carries
        // the application name, resource name, kind and ResourceType.Applied.
        var refused = await Assert.ThrowsAsync<DomainException>(() => Mediator.Request(new GetLiveArgoCDResourceManifestRequest(space, project, environment, application.Id.ToResourceSourceId(), web.DesiredResourceId.Value.ToString()), None));
        Assert.Contains("Argo CD gateway", refused.Message);
        var asked = ((RecordingStreamConnectionManager<Gateway.GetResourceManifestsResponse, Gateway.GetResourceManifestsRequest>)scope.Resolve<IUnaryStreamConnectionManager<Gateway.GetResourceManifestsResponse, Gateway.GetResourceManifestsRequest>>())
            .Queued.Last(q => q.ConnectionId.Value == StreamConnectionId.FromGrpcClientId(gateway.GrpcClientId).Value).Message;
        Assert.Equal(("shop", "web", "Deployment", ResourceType.Applied), (asked.ApplicationName, asked.ResourceName, asked.ResourceKind, asked.ResourceType));

        // So are the logs of its pods; an application of another space does not serve the project asked about, and its gateway is not asked.
        GetArgoCDContainerLogsRequest Logs(ArgoCDApplication of) => new(space, project, environment, of.Id.ToResourceSourceId(), web.DesiredResourceId.Value.ToString(), new KubernetesNamespace("web"), "web-1", "app", true);
        // The log request fails in the same way, and is queued once for the gateway with the
        // application's name, project and namespace, the pod's namespace, the pod, the container
        // and the previous-container flag.
        Assert.Contains("Argo CD gateway", (await Assert.ThrowsAsync<DomainException>(() => Mediator.Request(Logs(application), None))).Message);
        var queued = ((RecordingStreamConnectionManager<GetPodLogsResponse, GetPodLogsRequest>)scope.Resolve<IUnaryStreamConnectionManager<GetPodLogsResponse, GetPodLogsRequest>>()).Queued;
        var logs = Assert.Single(queued, q => q.ConnectionId.Value == StreamConnectionId.FromGrpcClientId(gateway.GrpcClientId).Value).Message;
        Assert.Equal(("shop", "team", "argocd", "web", "web-1", "app", true),
            (logs.ApplicationName, logs.ApplicationProject, logs.ApplicationNamespace, logs.ResourceNamespace, logs.PodName, logs.ContainerName, logs.PreviousContainer));
        // An application in another space, with an empty manifest and its own gateway, is used for
        // the request that must not reach any gateway.
        var (_, otherGateway, other) = await ArgoCDApplicationOfAGateway("");
        // The other application does not serve this project, so the request fails with
        // EntityNotFoundException and nothing is queued for the other gateway.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Mediator.Request(Logs(other), None));
        Assert.DoesNotContain(queued, q => q.ConnectionId.Value == StreamConnectionId.FromGrpcClientId(otherGateway.GrpcClientId).Value);

        // The application no longer serves the instance's scope: what it brought there goes.
        await scope.Resolve<IDomainEventPublisher>().Publish(new ArgoCDApplicationScopeModifiedDomainEvent(application, [new ArgoCDApplicationScopingIds(project, environment, null)]), None);
        Assert.Empty(await own.Resolve<AppliedKubernetesMonitoredResourceRepository>().List(instance.Id, None));
        Assert.Empty(await own.Resolve<IArgoCDDesiredResourceRepository>().List(instance.Id, None));
    }

    [Fact]
    public async Task AnEventsSessionBegunForAResourceAsksItsMonitorAndReturnsTheEventsItSendsMaskedOnce()
    {
        var (space, machine, installation, project, environment) = await MonitoredTarget();
        var deployment = new DeploymentId(Unique("Deployments"));
        var web = (await Deploy(space, project, environment, machine, deployment, "Deployment", "web")).UpdatedResource!;
        // Sensitive values stored against the deployment are used to mask what the monitor sends
        // back into the session.
        await scope.Resolve<IDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId>>()
            .Add(new KubernetesDeploymentSensitiveValues(new KubernetesExecutionSensitiveValuesId(Unique("Sensitive")), deployment, new SensitiveStringArray(["s3cret"])), None);
        var present = new PresentMonitoredResourceResource(web.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web"), new GroupVersionKindResource("apps", "v1", "Deployment"),
            new ResourceStatusResource(StatusCodeResource.Healthy, ""), new ResourceSyncStatusResource(SyncStatusCodeResource.InSync, ""), new ManifestWithSensitiveValues(Manifest("Deployment", "web"))) { KubernetesNamespace = new KubernetesNamespace("web") };
        await Mediator.Do(new UpdateLiveStatusResourcesCommand(web.ApplicationInstanceId, machine, [present], [], [], []), None);

        // Beginning the session queues a fetch request to the installation's monitor. The request
        // carries the new session id and the resource's namespace, name and kind.
        var begun = await Mediator.Do(new BeginResourceEventsSessionCommand(space, project, environment, null, machine, web.DesiredResourceId.Value.ToString()), None);

        var asked = ((RecordingStreamConnectionManager<Agent.FetchEventsResponse, Agent.FetchEventsRequest>)scope.Resolve<IStreamConnectionManager<Agent.FetchEventsResponse, Agent.FetchEventsRequest>>())
            .Queued.Single(q => q.ConnectionId.Value == installation.Value).Message;
        Assert.Equal((begun.SessionId.Value.ToString(), "web", "web", "Deployment"), (asked.SessionId.Value, asked.Namespace, asked.Name, asked.Kind));

        var seen = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow);
        var reply = new Agent.FetchEventsResponse
        {
            SessionId = asked.SessionId,
            Events = { new Agent.Event { FirstObservedTime = seen, LastObservedTime = seen, Count = 2, Reason = "Pulled", Type = "Normal", Manifest = new Agent.YamlManifest { Value = "apiVersion: v1\nkind: Event\nmessage: token s3cret\n" } } }
        };
        // The reply is mapped with the installation that sent it. The event's manifest carries the
        // secret that must come back masked.
        await Mediator.Do(EventsMapper.MapModifyResourceEventsSessionCommand(reply, installation), None);

        // The first read returns the session as completed, holding the one event with its reason
        // and count and with the secret masked.
        var events = await Mediator.Request(new GetResourceEventsRequest(space, begun.SessionId), None);
        Assert.True(events.IsSessionCompleted);
        var pulled = Assert.Single(events.Events);
        Assert.Equal(("Pulled", 2), (pulled.Reason, pulled.Count));
        Assert.Contains("token ********", pulled.Manifest);
        // A second read of the same session throws, so a completed session can be read only once.
        await Assert.ThrowsAsync<KubernetesSessionException<ResourceEventsSessionId>>(() => Mediator.Request(new GetResourceEventsRequest(space, begun.SessionId), None));
    }

    [Fact]
    public async Task ALogsSessionBegunForAPodsContainerAsksItsMonitorAndReturnsTheLinesItSendsMaskedOnce()
    {
        var (space, machine, installation, project, environment) = await MonitoredTarget();
        var deployment = new DeploymentId(Unique("Deployments"));
        // Here the pod itself is the desired resource, so the logs session can be begun on it by
        // its desired resource id.
        var pod = (await Deploy(space, project, environment, machine, deployment, "Pod", "web-1")).UpdatedResource!;
        await scope.Resolve<IDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId>>()
            .Add(new KubernetesDeploymentSensitiveValues(new KubernetesExecutionSensitiveValuesId(Unique("Sensitive")), deployment, new SensitiveStringArray(["s3cret"])), None);
        // The live manifest gives app a restart count of 2 and sidecar a restart count of 0. The
        // session commands below read those restart counts.
        var live = "apiVersion: v1\nkind: Pod\nmetadata:\n  name: web-1\n  namespace: web\nspec:\n  containers:\n  - name: app\n  - name: sidecar\n"
                   + "status:\n  containerStatuses:\n  - name: app\n    restartCount: 2\n  - name: sidecar\n    restartCount: 0\n";
        var present = new PresentMonitoredResourceResource(pod.DesiredResourceId, new KubernetesMonitoredResourceId(Guid.NewGuid()), new KubernetesResourceName("web-1"), new GroupVersionKindResource("", "v1", "Pod"),
            new ResourceStatusResource(StatusCodeResource.Healthy, ""), new ResourceSyncStatusResource(SyncStatusCodeResource.InSync, ""), new ManifestWithSensitiveValues(live)) { KubernetesNamespace = new KubernetesNamespace("web") };
        await Mediator.Do(new UpdateLiveStatusResourcesCommand(pod.ApplicationInstanceId, machine, [present], [], [], []), None);

        // The previous container is asked for only of one that restarted.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Mediator.Do(new BeginContainerLogsSessionCommand(space, project, environment, null, machine, pod.DesiredResourceId.Value.ToString(), "web-1", "sidecar", true), None));
        // Asking for the previous container of app is accepted, because app has restarted.
        var begun = await Mediator.Do(new BeginContainerLogsSessionCommand(space, project, environment, null, machine, pod.DesiredResourceId.Value.ToString(), "web-1", "app", true), None);

        var asked = ((RecordingStreamConnectionManager<Agent.FetchContainerLogsResponse, Agent.FetchContainerLogsRequest>)scope.Resolve<IStreamConnectionManager<Agent.FetchContainerLogsResponse, Agent.FetchContainerLogsRequest>>())
            .Queued.Single(q => q.ConnectionId.Value == installation.Value).Message;
        // The request queued to the monitor carries the session id, the namespace, pod, container
        // and previous-container flag.
        Assert.Equal((begun.SessionId.Value.ToString(), "web", "web-1", "app", true), (asked.SessionId.Value, asked.Namespace, asked.PodName, asked.ContainerName, asked.ShowPreviousContainer));

        var at = DateTimeOffset.UtcNow;
        var reply = new Agent.FetchContainerLogsResponse
        {
            SessionId = asked.SessionId,
            LogLines = { new Agent.LogLine { Timestamp = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTimeOffset(at), Message = "token s3cret" } }
        };
        // The single log line carries the secret. It must come back masked, with its timestamp
        // turned into an Instant equal to the one sent.
        await Mediator.Do(ContainerLogsMapper.MapModifyContainerLogSessionCommand(reply, installation), None);

        var logs = await Mediator.Request(new GetContainerLogsRequest(space, begun.SessionId), None);
        Assert.True(logs.IsSessionCompleted);
        var line = Assert.Single(logs.Logs);
        Assert.Equal(("token ********", Instant.FromDateTimeOffset(at)), (line.Message, line.Timestamp));
        // A second read of the completed session throws, as it does for events sessions.
        await Assert.ThrowsAsync<KubernetesSessionException<ContainerLogSessionId>>(() => Mediator.Request(new GetContainerLogsRequest(space, begun.SessionId), None));
    }

    [Fact]
    public async Task AnArgoCDApplicationReadUnderItsGatewayIsItsOwnResourceWithItsSpecAsTheManifest()
    {
        var (project, environment) = (new ProjectId(Unique("Projects")), new DeploymentEnvironmentId(Unique("Environments")));
        // The manifest is JSON: metadata with a name and creation timestamp, and a spec with a
        // project and a destination.
        var manifest = "{\"apiVersion\":\"argoproj.io/v1alpha1\",\"kind\":\"Application\",\"metadata\":{\"name\":\"shop\",\"creationTimestamp\":\"2026-01-01T00:00:00Z\"},\"spec\":{\"project\":\"team\",\"destination\":{\"namespace\":\"web\"}}}";
        var (space, gateway, application) = await ArgoCDApplicationOfAGateway(manifest);

        // Both the detail and the manifest are read under the gateway's resource-source id, using
        // the application's Uid as the resource id.
        var detail = (await Mediator.Request(new GetLiveArgoCDResourceRequest(space, project, environment, gateway.Id.ToResourceSourceId(), application.Uid.ToString()), None)).Resource;
        var target = await Mediator.Request(new GetLiveArgoCDResourceManifestRequest(space, project, environment, gateway.Id.ToResourceSourceId(), application.Uid.ToString()), None);

        Assert.Equal(("shop", "Application", application.Uid), (detail.Name.Value, detail.Kind, detail.DesiredResourceId!.Value));
        // Only the spec is returned, as YAML with metadata dropped. Line endings are normalised to
        // "\n" before comparing, so the result does not depend on the platform.
        Assert.Equal("project: team\ndestination:\n  namespace: web\n", target.LiveManifest.ReplaceLineEndings("\n"));
        // A Uid that matches no application under the gateway is expected to throw
        // EntityNotFoundException.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Mediator.Request(new GetLiveArgoCDResourceRequest(space, project, environment, gateway.Id.ToResourceSourceId(), Guid.NewGuid().ToString()), None));
    }

    [Fact]
    public async Task AnArgoCDApplicationInSyncWithItsClusterShowsItsSyncUnknownOnceItsGitSourceIsOutOfSyncWhileHealthIsVerified()
    {
        // This toggle is set through the server's IConfiguration indexer with a colon-separated
        // key, and reset to null in the finally.
        const string toggle = "Octopus:FeatureToggles:VerifyArgoCDApplicationHealthFeatureToggle";
        var settings = server.Services.GetRequiredService<IConfiguration>();
        var (space, gateway, application) = await ArgoCDApplicationOfAGateway("{\"apiVersion\":\"argoproj.io/v1alpha1\",\"kind\":\"Application\",\"metadata\":{\"name\":\"shop\",\"creationTimestamp\":\"2026-01-01T00:00:00Z\"},\"spec\":{}}");
        // The application's sync status is set in memory only; the object is not saved again after
        // this change.
        application.SyncStatusCode = ArgoCDApplicationSyncStatus.Synced;
        var state = new ArgoCDApplicationSourceGitState(new ArgoCDApplicationSourceGitStateId(Unique("GitStates")), application.Id, ArgoCDGitSyncStatusCode.InSync);
        var states = scope.Resolve<IDocumentStore<ArgoCDApplicationSourceGitState, ArgoCDApplicationSourceGitStateId>>();
        await states.Add(state, None);
        // Each read uses a fresh project and environment that have no instance. Only the gateway,
        // the application Uid and the git state decide the sync status asserted.
        async Task<string?> Sync() => (await Mediator.Request(new GetLiveArgoCDResourceRequest(space, new ProjectId(Unique("Projects")), new DeploymentEnvironmentId(Unique("Environments")),
            gateway.Id.ToResourceSourceId(), application.Uid.ToString()), None)).Resource.SyncStatus?.Value;
        try
        {
            settings[toggle] = "true";
            // With the application Synced and its git state InSync, InSync is expected. Once the
            // git state is stored as OutOfSync, the same application reads as Unknown.
            Assert.Equal(nameof(SyncStatusCode.InSync), await Sync());
            state.GitSyncStatusCode = ArgoCDGitSyncStatusCode.OutOfSync;
            await states.Update(state, None);
            Assert.Equal(nameof(SyncStatusCode.Unknown), await Sync());
        }
        finally
        {
            settings[toggle] = null;
        }
    }

    [Fact]
    public async Task EventsOfAnArgoCDApplicationAreAskedOfItsGatewayAndRefusedWhileItHasNoStreamOpen()
    {
        var (space, gateway, application) = await ArgoCDApplicationOfAGateway("");

        // The request is refused with a message naming the Argo CD gateway, and is still queued
        // once on the gateway's unary events manager.
        var refused = await Assert.ThrowsAsync<DomainException>(() => Mediator.Request(new GetArgoCDResourceEventsRequest(space, new ProjectId(Unique("Projects")), new DeploymentEnvironmentId(Unique("Environments")),
            gateway.Id.ToResourceSourceId(), application.Uid.ToString()), None));

        Assert.Contains("Argo CD gateway", refused.Message);
        var asked = Assert.Single(((RecordingStreamConnectionManager<Gateway.GetResourceEventsResponse, Gateway.GetResourceEventsRequest>)scope.Resolve<IUnaryStreamConnectionManager<Gateway.GetResourceEventsResponse, Gateway.GetResourceEventsRequest>>()).Queued,
            q => q.ConnectionId.Value == StreamConnectionId.FromGrpcClientId(gateway.GrpcClientId).Value).Message;
        // The queued request carries the application's name, project and namespace, and an empty
        // resource name.
        Assert.Equal(("shop", "team", "argocd", ""), (asked.ApplicationName, asked.ApplicationProject, asked.ApplicationNamespace, asked.ResourceName));
    }

    [Fact]
    public async Task EventsAMonitorSendsToASessionAreMaskedWithTheDeploymentsSensitiveValuesAndOnlyItsOwnMonitorMaySend()
    {
        var deployment = new DeploymentId(Unique("Deployments"));
        await scope.Resolve<IDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId>>()
            .Add(new KubernetesDeploymentSensitiveValues(new KubernetesExecutionSensitiveValuesId(Unique("Sensitive")), deployment, new SensitiveStringArray(["s3cret"])), None);
        var installation = new KubernetesMonitorInstallationId(Guid.NewGuid().ToString());
        // The session is stored straight through its repository, tied to a user, an installation
        // and the deployment whose sensitive values mask its events.
        var sessions = scope.Resolve<IKubernetesSessionRepository<ResourceEventsSession, ResourceEventsSessionId>>();
        var session = new ResourceEventsSession(new ResourceEventsSessionId(Guid.NewGuid()), new UserId("Users-1"), installation, deployment);
        await sessions.Store(session, None);
        var seen = Instant.FromUtc(2026, 1, 1, 12, 0);
        var pulled = new KubernetesEventResource(seen, seen, 1, "Pulled", "Pulled", "image pulled", "kubelet", "node-1", "Normal", "apiVersion: v1\nkind: Event\nmessage: token s3cret\n");

        // A modify command from any other installation is refused with InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            Mediator.Do(new ModifyResourceEventsSessionCommand(session.SessionId, new KubernetesMonitorInstallationId(Guid.NewGuid().ToString()), [pulled]), None));
        // The session's own installation is accepted. The stored session is then completed, and
        // its one event's manifest shows asterisks in place of the secret.
        await Mediator.Do(new ModifyResourceEventsSessionCommand(session.SessionId, installation, [pulled]), None);

        var stored = await sessions.Get(session.SessionId, None);
        Assert.True(stored.IsCompleted);
        Assert.Contains("********", Assert.Single(stored.Events).Manifest);
        Assert.DoesNotContain("s3cret", stored.Events.Single().Manifest);
    }

    [Fact]
    public async Task AMonitorRegisteredAgainForItsMachineReplacesTheFirstAndKeepsItsTokenWhenAsked()
    {
        var (space, machine) = await KubernetesTarget();
        var installation = new KubernetesMonitorInstallationId(Guid.NewGuid().ToString());

        // Both registrations use the same installation and machine. The first returns an
        // authentication token; the second asks to keep the existing token and gets none back.
        var first = await Mediator.Do(new RegisterKubernetesMonitorCommand(space, installation, machine.Id.ToMachineId()), None);
        var again = await Mediator.Do(new RegisterKubernetesMonitorCommand(space, installation, machine.Id.ToMachineId()) { PreserveAuthenticationToken = true }, None);

        Assert.NotNull(first.AuthenticationToken);
        Assert.Null(again.AuthenticationToken);
        // The thumbprint returned is the one stored in the certificate configuration that
        // KubernetesTarget makes sure exists.
        Assert.Equal("AB12CD34", again.ServerCertificateThumbprint);
        // Only one monitor is left for the machine, and it is the second registration's, which has
        // a new id. Registering again replaces the monitor rather than adding a second one.
        var monitors = scope.Resolve<IDocumentStore<KubernetesMonitor, KubernetesMonitorId>>().Query().Where(m => m.MachineId == machine.Id.ToMachineId()).ToList();
        Assert.Equal(again.Resource.Id, Assert.Single(monitors).Id);
        Assert.NotEqual(first.Resource.Id, again.Resource.Id);
        Assert.Equal(installation, (await Mediator.Request(new GetKubernetesMonitorByIdRequest(again.Resource.Id), None)).Resource.InstallationId);

        // After deletion by id, the monitor's document is gone from the store.
        await Mediator.Do(new DeleteKubernetesMonitorByIdCommand(again.Resource.Id), None);
        Assert.Null(await scope.Resolve<IDocumentStore<KubernetesMonitor, KubernetesMonitorId>>().GetOrNullAsync(again.Resource.Id, None));
    }

    [Fact]
    public async Task AMonitorForAMachineTheServerDoesNotHaveIsRefused()
    {
        var (space, _) = await KubernetesTarget();

        // The id names no stored machine. Registration fails with a DomainValidationException
        // whose message includes that id.
        var refusal = await Assert.ThrowsAsync<DomainValidationException>(() =>
            Mediator.Do(new RegisterKubernetesMonitorCommand(space, new KubernetesMonitorInstallationId(Guid.NewGuid().ToString()), new MachineId("Machines-missing")), None));
        Assert.Contains("Machines-missing", refusal.Message);
    }

    [Fact]
    public async Task TheDailyCleanupRemovesAManifestNoResourceReferencesWhileManifestsAreKeptInTheDatabase()
    {
        const string toggle = "OCTOPUS__FeatureToggles__StoreKLOSManifestsInTheDatabaseFeatureToggle";
        await using var run = scope.BeginLifetimeScope();
        var context = run.Resolve<ObservabilityDbContext>();
        // The manifest is added straight to the context, so no applied resource refers to it.
        var orphan = new KubernetesManifest(new ManifestId(Guid.NewGuid()), new ManifestWithSensitiveValues(Manifest("Pod", "web")));
        context.KubernetesManifests.Add(orphan);
        await context.SaveChangesAsync(None);
        try
        {
            // The same environment-variable toggle as the manifest-storage test. It is cleared in
            // the finally so later tests run with it off.
            Environment.SetEnvironmentVariable(toggle, "true");
            // The cleanup task is picked out from the periodic services and run once through
            // DoWork.
            await run.Resolve<IEnumerable<IPeriodicBackgroundService>>().OfType<CleanupOrphanedManifestBackgroundTask>().Single().DoWork(None);
        }
        finally
        {
            Environment.SetEnvironmentVariable(toggle, null);
        }

        // The check queries the context again, and the orphaned manifest must no longer be there.
        Assert.False(context.KubernetesManifests.Any(m => m.Id == orphan.Id));
    }

    [Fact]
    public void TheArtifactSizeGaugeReadsTheLiveStatusDirectoryOfTheAttachmentStore()
    {
        // The gauge reads the live-status directory under the attachment store's root, which is
        // created here if it does not exist.
        var directory = Path.Combine(scope.Resolve<IEncryptedAttachmentStore>().RootDirectoryPath, AttachmentStoreManifestRepository.LiveObjectStatusRootEncryptedAttachmentDirectoryName);
        Directory.CreateDirectory(directory);
        // Writes 3 * 1024 = 3072 bytes, which is 3 KB. The expectation is at least 3 rather than
        // exactly 3, because the shared directory may already hold files.
        File.WriteAllBytes(Path.Combine(directory, Unique("size")), new byte[3 * 1024]);
        long? sizeInKb = null;
        using var listener = new MeterListener();
        // Measurement events are enabled only for the instrument with this name, so values from
        // other instruments never reach the callback.
        listener.InstrumentPublished = (instrument, l) =>
        {
            if (instrument.Name == "octopus_artifacts_kubernetesliveobjectstatusmanifest_directorysizekb") l.EnableMeasurementEvents(instrument);
        };
        // The callback keeps the last value measured. RecordObservableInstruments makes observable
        // instruments report their values when it is called.
        listener.SetMeasurementEventCallback<long>((_, value, _, _) => sizeInKb = value);
        listener.Start();
        listener.RecordObservableInstruments();

        // sizeInKb stays null if the instrument is never published, and the lifted comparison with
        // null is false, so the assertion then fails.
        Assert.True(sizeInKb >= 3);
    }

    /// <summary>
    /// The rows run Waiting and Unavailable, which win over any health code. Next come a Live
    /// instance whose last update is 6 minutes old (Stale) and one with no health codes (Unknown).
    /// Then come rows showing that Healthy ignores Suspended and NotApplicable, and that
    /// Progressing, Degraded, Missing and OutOfSync each outrank the one before. GitDrift also
    /// gives OutOfSync, and Unknown health wins over OutOfSync.
    /// </summary>
    [Theory]
    [InlineData(ApplicationInstanceDeploymentStatus.Waiting, new[] { HealthStatusCode.Degraded }, new SyncStatusCode[0], 0, ApplicationInstanceLiveStatus.Waiting)]
    [InlineData(ApplicationInstanceDeploymentStatus.Unavailable, new[] { HealthStatusCode.Healthy }, new SyncStatusCode[0], 0, ApplicationInstanceLiveStatus.Unavailable)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new[] { HealthStatusCode.Healthy }, new SyncStatusCode[0], 6, ApplicationInstanceLiveStatus.Stale)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new HealthStatusCode[0], new SyncStatusCode[0], 0, ApplicationInstanceLiveStatus.Unknown)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new[] { HealthStatusCode.Healthy, HealthStatusCode.Suspended, HealthStatusCode.NotApplicable }, new[] { SyncStatusCode.InSync, SyncStatusCode.NotApplicable }, 0, ApplicationInstanceLiveStatus.Healthy)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new[] { HealthStatusCode.Healthy, HealthStatusCode.Progressing }, new SyncStatusCode[0], 0, ApplicationInstanceLiveStatus.Progressing)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new[] { HealthStatusCode.Progressing, HealthStatusCode.Degraded }, new SyncStatusCode[0], 0, ApplicationInstanceLiveStatus.Degraded)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new[] { HealthStatusCode.Degraded, HealthStatusCode.Missing }, new SyncStatusCode[0], 0, ApplicationInstanceLiveStatus.Missing)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new[] { HealthStatusCode.Missing }, new[] { SyncStatusCode.OutOfSync }, 0, ApplicationInstanceLiveStatus.OutOfSync)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new[] { HealthStatusCode.Healthy }, new[] { SyncStatusCode.GitDrift }, 0, ApplicationInstanceLiveStatus.OutOfSync)]
    [InlineData(ApplicationInstanceDeploymentStatus.Live, new[] { HealthStatusCode.Unknown }, new[] { SyncStatusCode.OutOfSync }, 0, ApplicationInstanceLiveStatus.Unknown)]
    public void TheReducerGivesTheMostSevereStatusOfAnInstancesResources(ApplicationInstanceDeploymentStatus deployment, HealthStatusCode[] health, SyncStatusCode[] sync, int minutesSinceUpdate, ApplicationInstanceLiveStatus expected)
    {
        // The last update is Now minus the row's minutes: 0 gives the current instant, and 6 gives
        // six minutes earlier, which the third row expects to read as Stale.
        var status = LiveStatusReducer.CalculateCombinedStatus(deployment, health.ToHashSet(), sync.ToHashSet(), Now, Now - Duration.FromMinutes(minutesSinceUpdate));

        Assert.Equal(expected, status);
    }

    [Fact]
    public void HealthAloneIgnoresSyncAndSyncReducesByItsOwnPrecedence()
    {
        // Health alone gives Healthy for a Live instance with only Healthy codes, even with a null
        // last-update time.
        Assert.Equal(ApplicationInstanceLiveStatus.Healthy, LiveStatusReducer.CalculateHealthStatus(ApplicationInstanceDeploymentStatus.Live, new HashSet<HealthStatusCode> { HealthStatusCode.Healthy }, Now, null));
        // Sync has an order of its own: GitDrift outranks InSync, and OutOfSync outranks GitDrift.
        Assert.Equal(SyncStatusCode.GitDrift, SyncStatusReducer.Reduce([SyncStatusCode.InSync, SyncStatusCode.GitDrift]));
        Assert.Equal(SyncStatusCode.OutOfSync, SyncStatusReducer.Reduce([SyncStatusCode.GitDrift, SyncStatusCode.OutOfSync]));
        // A Waiting deployment gives Waiting for sync even when OutOfSync is reported, the same
        // way it does for health.
        Assert.Equal(SyncStatusCode.Waiting, SyncStatusReducer.Reduce(ApplicationInstanceDeploymentStatus.Waiting, [SyncStatusCode.OutOfSync]));
    }
}
