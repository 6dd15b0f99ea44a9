using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Persistence;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.Core.Features.DeploymentEnvironments;

/// <summary>The environments whose names (any case) are among those given; a name no environment has fails the lookup.</summary>
public class GetDeploymentEnvironmentsByNamesRequestHandler(IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments)
    : IHandleRequest<GetDeploymentEnvironmentsByNamesRequest, GetDeploymentEnvironmentsByNamesResponse>
{
    public Task<GetDeploymentEnvironmentsByNamesResponse> Handle(GetDeploymentEnvironmentsByNamesRequest request, CancellationToken cancellationToken)
    {
        var found = environments.InMessageSpace().Query().AsEnumerable()
            .Where(e => request.Names.Any(n => string.Equals(n.Value, e.Name, StringComparison.OrdinalIgnoreCase)))
            .ToArray();
        var unknown = request.Names.Where(n => found.All(e => !string.Equals(n.Value, e.Name, StringComparison.OrdinalIgnoreCase))).Select(n => $"'{n}'").ToArray();
        if (unknown.Length > 0)
            throw new EntityNotFoundException(unknown.Length == 1 ? $"The environment {unknown[0]} was not found." : $"The environments {string.Join(", ", unknown)} were not found.");

        return Task.FromResult(new GetDeploymentEnvironmentsByNamesResponse(found.Select(e => new DeploymentEnvironmentResource { Id = e.Id, Name = e.Name }).ToArray()));
    }
}
