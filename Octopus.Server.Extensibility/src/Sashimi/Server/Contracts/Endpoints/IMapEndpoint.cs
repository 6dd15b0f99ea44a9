using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>Converts an endpoint between its stored form and its API resource.</summary>
public interface IMapEndpoint
{
    ValueTask<EndpointResource> MapToResource(Endpoint model, CancellationToken cancellationToken);
    ValueTask<Endpoint> CreateModel(EndpointResource resource, Endpoint? existing, CancellationToken cancellationToken);
}
