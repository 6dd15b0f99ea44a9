using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Infrastructure.OpenTelemetry.MetricProducers;

/// <summary>A source of server metrics; one made by the container when it is built keeps its instruments on the meter.</summary>
public interface IMetricProducer
{
    Task UpdateMetrics(CancellationToken cancellationToken);
}
