using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Environments;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.Core.Features.DeploymentEnvironments;

/// <summary>The environments whose names (any case) are among those given.</summary>
public class GetDeploymentEnvironmentsByNamesRequestHandler(IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments)
    : IHandleRequest<GetDeploymentEnvironmentsByNamesRequest, GetDeploymentEnvironmentsByNamesResponse>
{
    public Task<GetDeploymentEnvironmentsByNamesResponse> Handle(GetDeploymentEnvironmentsByNamesRequest request, CancellationToken cancellationToken)
        => Task.FromResult(new GetDeploymentEnvironmentsByNamesResponse(environments.Query().AsEnumerable()
            .Where(e => request.Names.Any(n => string.Equals(n.Value, e.Name, StringComparison.OrdinalIgnoreCase)))
            .Select(e => new DeploymentEnvironmentResource { Id = e.Id, Name = e.Name })
            .ToArray()));
}
