/*
 * Resolves a single environment in the message's space by name. It loads that space's environments
 * into memory and compares names case-insensitively. The reply holds only the environment's id and
 * name.
 */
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

/// <summary>The environment of the name given (any case), from the document store.</summary>
public class GetDeploymentEnvironmentByNameRequestHandler(IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments)
    : IHandleRequest<GetDeploymentEnvironmentByNameRequest, GetDeploymentEnvironmentByNameResponse>
{
    public Task<GetDeploymentEnvironmentByNameResponse> Handle(GetDeploymentEnvironmentByNameRequest request, CancellationToken cancellationToken)
    {
        // When several names differ only by case, the first one the query yields is used. If no
        // environment matches, EntityNotFoundException is thrown with the requested name in its
        // message. For example, "production" finds "Production".
        var environment = environments.InMessageSpace().Query().AsEnumerable().FirstOrDefault(e => string.Equals(e.Name, request.Name?.Value, StringComparison.OrdinalIgnoreCase))
                          ?? throw new EntityNotFoundException($"The environment '{request.Name}' was not found.");
        // The work is synchronous, so the response is returned as an already-completed task.
        return Task.FromResult(new GetDeploymentEnvironmentByNameResponse(new DeploymentEnvironmentResource { Id = environment.Id, Name = environment.Name }));
    }
}
