using NodaTime;
using Octopus.Observability.Features.LiveStatus;
using Octopus.Observability.Models;

namespace Octopus.Tests;

public class Part008ObservabilityTests
{
    static readonly Instant Now = Instant.FromUtc(2026, 1, 1, 12, 0);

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
