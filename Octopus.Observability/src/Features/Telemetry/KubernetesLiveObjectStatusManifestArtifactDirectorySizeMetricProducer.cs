/*
 * Publishes an observable gauge that reports the size of the live-status artifact directory in
 * kilobytes. The gauge reads the size from the injected recorder whenever metrics are collected,
 * so no push or update step is needed.
 */
using System;
using System.Diagnostics.Metrics;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Infrastructure.OpenTelemetry.MetricProducers;

namespace Octopus.Observability.Features.Telemetry;

public class KubernetesLiveObjectStatusManifestArtifactDirectorySizeMetricProducer : IMetricProducer
{
    public KubernetesLiveObjectStatusManifestArtifactDirectorySizeMetricProducer(Meter meter, IKubernetesLiveObjectStatusManifestArtifactDirectorySizeRecorder recorder)
    {
        meter.CreateObservableGauge(
            "octopus_artifacts_kubernetesliveobjectstatusmanifest_directorysizekb",
            () => (long)(recorder.GetDirectorySizeInBytes() / 1024),
            "kb",
            "The size in kb of the LiveStatus sub-directory in the Artifacts directory.");
    }

    /// <summary>
    /// Does nothing, because the gauge callback registered above pulls its value on each
    /// collection.
    /// </summary>
    public async Task UpdateMetrics(CancellationToken cancellationToken) => await Task.CompletedTask;
}
