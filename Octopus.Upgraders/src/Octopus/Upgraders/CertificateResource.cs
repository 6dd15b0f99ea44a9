namespace Octopus.Upgraders;

/// <summary>
/// The certificate document as upgrade scripts see it: only the members they name.
/// </summary>
public class CertificateResource
{
    public CertificateMetadata CertificateMetadata { get; set; }
}
