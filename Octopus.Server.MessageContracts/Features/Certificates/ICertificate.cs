namespace Octopus.Server.MessageContracts.Features.Certificates;

/// <summary>The document of a certificate; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface ICertificate
{
}
