using Autofac;
using Microsoft.Extensions.DependencyInjection;
using NodaTime;
using Octopus.Core.Model.Configuration;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Observability;
using Octopus.Core.Persistence;
using Octopus.Observability.Features.LiveStatus;
using Octopus.Observability.Models;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Tests;

[Collection(ServerCollection.Name)]
public class Part008ObservabilityTests(ServerFactory server)
{
    static readonly Instant Now = Instant.FromUtc(2026, 1, 1, 12, 0);
    static readonly CancellationToken None = CancellationToken.None;
    readonly ILifetimeScope scope = server.Services.GetRequiredService<ILifetimeScope>();
    IMediator Mediator => scope.Resolve<IMediator>();

    static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N")[..8];

    async Task<(SpaceId Space, DeploymentTarget Machine)> KubernetesTarget()
    {
        var space = new SpaceId(Unique("Spaces"));
        var machine = new DeploymentTarget(Unique("Machines"), space, "cluster");
        await scope.Resolve<IDocumentStore<DeploymentTarget, string>>().Add(machine, None);
        var certificates = scope.Resolve<IDocumentStore<GrpcCertificateConfiguration, string>>();
        if (await certificates.GetOrNullAsync(GrpcCertificateConfiguration.SingletonId, None) == null)
            await certificates.Add(new GrpcCertificateConfiguration("AB12CD34"), None);
        return (space, machine);
    }

    [Fact]
    public async Task AMonitorRegisteredAgainForItsMachineReplacesTheFirstAndKeepsItsTokenWhenAsked()
    {
        var (space, machine) = await KubernetesTarget();
        var installation = new KubernetesMonitorInstallationId(Guid.NewGuid().ToString());

        var first = await Mediator.Do(new RegisterKubernetesMonitorCommand(space, installation, machine.Id.ToMachineId()), None);
        var again = await Mediator.Do(new RegisterKubernetesMonitorCommand(space, installation, machine.Id.ToMachineId()) { PreserveAuthenticationToken = true }, None);

        Assert.NotNull(first.AuthenticationToken);
        Assert.Null(again.AuthenticationToken);
        Assert.Equal("AB12CD34", again.ServerCertificateThumbprint);
        var monitors = scope.Resolve<IDocumentStore<KubernetesMonitor, KubernetesMonitorId>>().Query().Where(m => m.MachineId == machine.Id.ToMachineId()).ToList();
        Assert.Equal(again.Resource.Id, Assert.Single(monitors).Id);
        Assert.NotEqual(first.Resource.Id, again.Resource.Id);
        Assert.Equal(installation, (await Mediator.Request(new GetKubernetesMonitorByIdRequest(again.Resource.Id), None)).Resource.InstallationId);

        await Mediator.Do(new DeleteKubernetesMonitorByIdCommand(again.Resource.Id), None);
        Assert.Null(await scope.Resolve<IDocumentStore<KubernetesMonitor, KubernetesMonitorId>>().GetOrNullAsync(again.Resource.Id, None));
    }

    [Fact]
    public async Task AMonitorForAMachineTheServerDoesNotHaveIsRefused()
    {
        var (space, _) = await KubernetesTarget();

        var refusal = await Assert.ThrowsAsync<DomainValidationException>(() =>
            Mediator.Do(new RegisterKubernetesMonitorCommand(space, new KubernetesMonitorInstallationId(Guid.NewGuid().ToString()), new MachineId("Machines-missing")), None));
        Assert.Contains("Machines-missing", refusal.Message);
    }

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
        var status = LiveStatusReducer.CalculateCombinedStatus(deployment, health.ToHashSet(), sync.ToHashSet(), Now, Now - Duration.FromMinutes(minutesSinceUpdate));

        Assert.Equal(expected, status);
    }

    [Fact]
    public void HealthAloneIgnoresSyncAndSyncReducesByItsOwnPrecedence()
    {
        Assert.Equal(ApplicationInstanceLiveStatus.Healthy, LiveStatusReducer.CalculateHealthStatus(ApplicationInstanceDeploymentStatus.Live, new HashSet<HealthStatusCode> { HealthStatusCode.Healthy }, Now, null));
        Assert.Equal(SyncStatusCode.GitDrift, SyncStatusReducer.Reduce([SyncStatusCode.InSync, SyncStatusCode.GitDrift]));
        Assert.Equal(SyncStatusCode.OutOfSync, SyncStatusReducer.Reduce([SyncStatusCode.GitDrift, SyncStatusCode.OutOfSync]));
        Assert.Equal(SyncStatusCode.Waiting, SyncStatusReducer.Reduce(ApplicationInstanceDeploymentStatus.Waiting, [SyncStatusCode.OutOfSync]));
    }
}
