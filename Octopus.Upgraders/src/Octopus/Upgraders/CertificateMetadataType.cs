namespace Octopus.Upgraders;

/// <summary>
/// Whether a stored certificate could be read when its metadata was written.
/// </summary>
public enum CertificateMetadataType
{
    Valid,
    Invalid
}
