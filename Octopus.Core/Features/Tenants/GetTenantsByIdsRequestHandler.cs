/*
 * Looks up tenants by id through InMessageSpace and returns them as resources.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Persistence;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Features.Tenants;

/// <summary>The tenants of the ids given that exist.</summary>
public class GetTenantsByIdsRequestHandler(IReadOnlyDocumentStore<Tenant, string> tenants) : IHandleRequest<GetTenantsByIdsRequest, GetTenantsByIdsResponse>
{
    /// <summary>
    /// Ids are passed as their string values, and the response keeps whatever order GetManyAsync
    /// returns, so it can be shorter than the request.
    /// </summary>
    public async Task<GetTenantsByIdsResponse> Handle(GetTenantsByIdsRequest request, CancellationToken cancellationToken)
        => new((await tenants.InMessageSpace().GetManyAsync(request.Ids.Select(i => i.Value), cancellationToken)).Select(t => t.ToResource()).ToArray());
}
