using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Features.Tenants;

/// <summary>The tenants whose names (any case) are among those given; a name no tenant has fails the lookup.</summary>
public class GetTenantsByNamesRequestHandler(IReadOnlyDocumentStore<Tenant, string> tenants) : IHandleRequest<GetTenantsByNamesRequest, GetTenantsByNamesResponse>
{
    public Task<GetTenantsByNamesResponse> Handle(GetTenantsByNamesRequest request, CancellationToken cancellationToken)
    {
        var found = tenants.GetAllByNames(request.Names.Select(n => n.Value), "tenant");
        return Task.FromResult(new GetTenantsByNamesResponse(found.Select(t => t.ToResource()).ToArray()));
    }
}
