/*
 * Asks for tenants by tags, each given as a canonical id or name.
 */
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Server.MessageContracts.Features.Tenants;

public record GetTenantsByTagsRequestV1(TagCanonicalIdOrName[] Tags) : IRequest<GetTenantsByTagsRequestV1, GetTenantsByTagsResponseV1>;
