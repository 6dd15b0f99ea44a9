using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Features.Telemetry.Collectors;

/// <summary>A value reported in the server's telemetry, once for the whole server.</summary>
public interface ISystemTelemetryCollector
{
    string TelemetryKey { get; }
    Task<KeyValuePair<string, object>> Collect(CancellationToken cancellationToken);
}
