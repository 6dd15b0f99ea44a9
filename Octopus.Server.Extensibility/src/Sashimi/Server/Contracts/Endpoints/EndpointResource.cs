namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>An endpoint as the API shows it.</summary>
public abstract class EndpointResource
{
}
