using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Persistence;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Features.Tenants;

/// <summary>The tenants whose names (any case) are among those given; a name no tenant has fails the lookup.</summary>
public class GetTenantsByNamesRequestHandler(IReadOnlyDocumentStore<Tenant, string> tenants) : IHandleRequest<GetTenantsByNamesRequest, GetTenantsByNamesResponse>
{
    public Task<GetTenantsByNamesResponse> Handle(GetTenantsByNamesRequest request, CancellationToken cancellationToken)
    {
        var found = tenants.InMessageSpace().Query().AsEnumerable()
            .Where(t => request.Names.Any(n => string.Equals(n.Value, t.Name, StringComparison.OrdinalIgnoreCase)))
            .ToArray();
        var unknown = request.Names.Where(n => found.All(t => !string.Equals(n.Value, t.Name, StringComparison.OrdinalIgnoreCase))).Select(n => $"'{n}'").ToArray();
        if (unknown.Length > 0)
            throw new EntityNotFoundException(unknown.Length == 1 ? $"The tenant {unknown[0]} was not found." : $"The tenants {string.Join(", ", unknown)} were not found.");

        return Task.FromResult(new GetTenantsByNamesResponse(found.Select(t => t.ToResource()).ToArray()));
    }
}
