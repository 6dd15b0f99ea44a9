/*
 * Carries the tenants found for a GetTenantsByTagsRequestV1, as resources.
 */
namespace Octopus.Server.MessageContracts.Features.Tenants;

public record GetTenantsByTagsResponseV1(TenantResource[] Resources);
