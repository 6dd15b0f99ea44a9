/*
 * Asks for the tenants with the given ids; answered by GetTenantsByIdsResponse.
 */
namespace Octopus.Server.MessageContracts.Features.Tenants;

public record GetTenantsByIdsRequest(TenantId[] Ids) : IRequest<GetTenantsByIdsRequest, GetTenantsByIdsResponse>;
