namespace Octopus.Server.MessageContracts.Features.Tenants;

/// <summary>The document of a tenant; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface ITenant
{
}
