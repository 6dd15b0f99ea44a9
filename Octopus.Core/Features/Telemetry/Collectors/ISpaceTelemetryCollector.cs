using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Telemetry.Collectors;

/// <summary>A value reported in the server's telemetry for one space, or summed over all of them.</summary>
public interface ISpaceTelemetryCollector
{
    string TelemetryKey { get; }
    Task<KeyValuePair<string, object>> CollectForSpace(SpaceId spaceId, CancellationToken cancellationToken);
    Task<KeyValuePair<string, object>> CollectForAllSpaces(CancellationToken cancellationToken);
}
