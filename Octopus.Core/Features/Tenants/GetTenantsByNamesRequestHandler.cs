using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Features.Tenants;

/// <summary>The tenants whose names (any case) are among those given.</summary>
public class GetTenantsByNamesRequestHandler(IReadOnlyDocumentStore<Tenant, string> tenants) : IHandleRequest<GetTenantsByNamesRequest, GetTenantsByNamesResponse>
{
    public Task<GetTenantsByNamesResponse> Handle(GetTenantsByNamesRequest request, CancellationToken cancellationToken)
        => Task.FromResult(new GetTenantsByNamesResponse(tenants.Query().AsEnumerable()
            .Where(t => request.Names.Any(n => string.Equals(n.Value, t.Name, StringComparison.OrdinalIgnoreCase)))
            .Select(t => t.ToResource())
            .ToArray()));
}
