// Stand-in for the analytics service (Amplitude), which this machine cannot reach: it keeps the
// events it is given, in memory, and sends nothing.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Events;

namespace Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Amplitude
{
    public class RecordingAmplitudeAnalyticsService : IAmplitudeAnalyticsService
    {
        public ConcurrentQueue<BehaviouralAnalyticsEvent> Posted { get; } = new();

        public Task PostBackendEvents(IEnumerable<BehaviouralAnalyticsEvent> events, CancellationToken cancellationToken)
        {
            foreach (var e in events)
                Posted.Enqueue(e);
            return Task.CompletedTask;
        }
    }
}
