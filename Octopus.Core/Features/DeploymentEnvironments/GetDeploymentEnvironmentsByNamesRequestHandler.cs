/*
 * Resolves many environment names at once by passing their string values to the store's
 * GetAllByNames lookup. Each environment found is mapped to a resource holding only its id and
 * name.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Environments;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.Core.Features.DeploymentEnvironments;

/// <summary>The environments whose names (any case) are among those given; a name no environment has fails the lookup.</summary>
public class GetDeploymentEnvironmentsByNamesRequestHandler(IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments)
    : IHandleRequest<GetDeploymentEnvironmentsByNamesRequest, GetDeploymentEnvironmentsByNamesResponse>
{
    public Task<GetDeploymentEnvironmentsByNamesResponse> Handle(GetDeploymentEnvironmentsByNamesRequest request, CancellationToken cancellationToken)
    {
        // The request's typed names are unwrapped to strings. "environment" is the kind label
        // handed to GetAllByNames together with them.
        var found = environments.GetAllByNames(request.Names.Select(n => n.Value), "environment");
        // The array follows the order GetAllByNames returns.
        return Task.FromResult(new GetDeploymentEnvironmentsByNamesResponse(found.Select(e => new DeploymentEnvironmentResource { Id = e.Id, Name = e.Name }).ToArray()));
    }
}
