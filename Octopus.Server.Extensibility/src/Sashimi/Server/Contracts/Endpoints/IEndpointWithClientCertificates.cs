namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>An endpoint that signs in with client certificates.</summary>
public interface IEndpointWithClientCertificates
{
    System.Collections.Generic.IEnumerable<string> ClientCertificateIds { get; }
}
