namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>An endpoint that trusts server certificates.</summary>
public interface IEndpointWithServerCertificates
{
    System.Collections.Generic.IEnumerable<string> ServerCertificateIds { get; }
}
