namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>An endpoint reached through a proxy.</summary>
public interface IEndpointWithProxy
{
    string? ProxyId { get; set; }
}
