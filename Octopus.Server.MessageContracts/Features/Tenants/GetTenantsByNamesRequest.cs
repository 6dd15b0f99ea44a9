/*
 * Asks for the tenants with the given names; answered by GetTenantsByNamesResponse.
 */
namespace Octopus.Server.MessageContracts.Features.Tenants;

public record GetTenantsByNamesRequest(TenantName[] Names) : IRequest<GetTenantsByNamesRequest, GetTenantsByNamesResponse>;
