namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>An endpoint that signs in with an account.</summary>
public interface IEndpointWithAccount
{
    string? AccountId { get; }
}
