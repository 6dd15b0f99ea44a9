/*
 * Declares three integer histograms on one static meter, which every instance shares, for callers
 * to record resource counts per update.
 */
using System.Diagnostics.Metrics;

namespace Octopus.Core.Infrastructure.OpenTelemetry.MetricProducers;

/// <summary>The live-status metrics: how many resources each report carries.</summary>
public class LiveStatusMetricProducer
{
    /// <summary>
    /// Listeners and exporters must subscribe to this meter name to receive the histograms.
    /// </summary>
    public const string MeterName = "Octopus.LiveStatus";
    static readonly Meter Meter = new(MeterName);

    /// <summary>
    /// Each instrument is created once per instance, against the shared meter.
    /// </summary>
    public Histogram<int> LiveStatusUpdateResourceCount { get; } = Meter.CreateHistogram<int>("octopus.live_status.update.resource_count");
    public Histogram<int> LiveStatusUpdateKubernetesResourceCount { get; } = Meter.CreateHistogram<int>("octopus.live_status.update.kubernetes_resource_count");
    public Histogram<int> LiveStatusUpdateArgoCDResourceCount { get; } = Meter.CreateHistogram<int>("octopus.live_status.update.argocd_resource_count");
}
