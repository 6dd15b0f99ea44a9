/*
 * Carries the tenants found for a GetTenantsByNamesRequest, as resources.
 */
namespace Octopus.Server.MessageContracts.Features.Tenants;

public record GetTenantsByNamesResponse(TenantResource[] Resources);
