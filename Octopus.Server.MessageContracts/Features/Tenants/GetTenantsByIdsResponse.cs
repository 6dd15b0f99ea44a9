/*
 * Carries the tenants found for a GetTenantsByIdsRequest, as resources.
 */
namespace Octopus.Server.MessageContracts.Features.Tenants;

public record GetTenantsByIdsResponse(TenantResource[] Resources);
