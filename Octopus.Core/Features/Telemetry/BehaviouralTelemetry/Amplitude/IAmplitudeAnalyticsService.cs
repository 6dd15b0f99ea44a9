using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Events;

namespace Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Amplitude
{
    /// <summary>
    /// Sends analytics events from the server to the analytics service.
    /// </summary>
    public interface IAmplitudeAnalyticsService
    {
        Task PostBackendEvents(IEnumerable<BehaviouralAnalyticsEvent> events, CancellationToken cancellationToken);
    }
}
