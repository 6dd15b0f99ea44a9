using System;
using System.Collections.Generic;

namespace Octopus.Upgraders;

/// <summary>
/// The shape of the metadata that upgrade scripts store on a certificate document. The same shape
/// describes the root certificate and each certificate of its chain.
/// </summary>
public class CertificateMetadata
{
    public CertificateMetadataType Type { get; set; }
    public string ErrorMessage { get; set; }
    public string CertificateDataFormat { get; set; }
    public bool HasPrivateKey { get; set; }
    public CertificateMetadata RootCertificate { get; set; }
    public List<CertificateMetadata> CertificateChain { get; set; }
    public int Version { get; set; }
    public string SerialNumber { get; set; }
    public string SignatureAlgorithmName { get; set; }
    public DateTimeOffset NotBefore { get; set; }
    public DateTimeOffset NotAfter { get; set; }
    public string SubjectName { get; set; }
    public string IssuerName { get; set; }
    public string Thumbprint { get; set; }
    public List<string> SubjectAlternativeNames { get; set; }
}
