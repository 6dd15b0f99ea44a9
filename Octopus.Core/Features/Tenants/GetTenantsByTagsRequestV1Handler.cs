using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Persistence;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Variables;

namespace Octopus.Core.Features.Tenants;

/// <summary>
/// The tenants whose tags satisfy the tags given (by canonical id or name): one of the tags given of
/// each tag set named. The tags known are those the tenants carry.
/// </summary>
public class GetTenantsByTagsRequestV1Handler(IReadOnlyDocumentStore<Tenant, string> tenants) : IHandleRequest<GetTenantsByTagsRequestV1, GetTenantsByTagsResponseV1>
{
    public Task<GetTenantsByTagsResponseV1> Handle(GetTenantsByTagsRequestV1 request, CancellationToken cancellationToken)
    {
        var all = tenants.InMessageSpace().Query().AsEnumerable().ToArray();
        var allTags = TagsCarriedBy(all);
        var rules = new HashSet<TagCanonicalIdOrName>(request.Tags);
        return Task.FromResult(new GetTenantsByTagsResponseV1(all
            .Where(t => new TagTester(new AvailableTags(allTags, t.TenantTags.ToArray())).AreRulesSatisfied(rules))
            .Select(t => t.ToResource())
            .ToArray()));
    }

    /// <summary>The tags known: those the tenants carry, each once.</summary>
    public static AllTags TagsCarriedBy(IEnumerable<Tenant> tenants) => new(tenants.SelectMany(t => t.TenantTags).DistinctBy(t => t.Id).ToArray());
}
