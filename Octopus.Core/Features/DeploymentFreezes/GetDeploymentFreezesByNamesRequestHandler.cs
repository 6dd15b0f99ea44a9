/*
 * Loads every freeze in the store into memory and keeps those whose name appears in the request's
 * name list. Each kept freeze's string id is wrapped as a DeploymentFreezeId.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.DeploymentFreezes;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentFreeze;

namespace Octopus.Core.Features.DeploymentFreezes;

/// <summary>The deployment freezes whose names (any case) are among those given; names none has are left out.</summary>
public class GetDeploymentFreezesByNamesRequestHandler(IReadOnlyDocumentStore<DeploymentFreeze, string> freezes) : IHandleRequest<GetDeploymentFreezesByNamesRequest, GetDeploymentFreezesByNamesResponse>
{
    /// <summary>
    /// Each freeze is tested once, so a name asked for twice still gives one result. For example,
    /// ["q1 freeze", "Q1 FREEZE"] gives the single freeze "Q1 Freeze". Results keep the query's
    /// order, not the order of the names.
    /// </summary>
    public Task<GetDeploymentFreezesByNamesResponse> Handle(GetDeploymentFreezesByNamesRequest request, CancellationToken cancellationToken)
        => Task.FromResult(new GetDeploymentFreezesByNamesResponse(freezes.Query().AsEnumerable()
            .Where(f => request.Names.Contains(f.Name, StringComparer.OrdinalIgnoreCase))
            .Select(f => new DeploymentFreezeResource { Id = new DeploymentFreezeId(f.Id), Name = f.Name })
            .ToArray()));
}
