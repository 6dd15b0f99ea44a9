namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>An endpoint whose certificate variables are expanded into the certificate's own variables.</summary>
public interface IEndpointWithExpandableCertificate
{
}
