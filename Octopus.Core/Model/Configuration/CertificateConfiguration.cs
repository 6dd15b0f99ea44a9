using System;
using System.Security.Cryptography.X509Certificates;
using Octopus.Data.Model;

namespace Octopus.Core.Model.Configuration;

/// <summary>The server's own certificate, one document with a fixed id.</summary>
public class CertificateConfiguration(string id, string thumbprint) : IId
{
    public const string GlobalId = "certificate-global";

    public string Id { get; private set; } = id;
    public string Thumbprint { get; private set; } = thumbprint;
    /// <summary>The certificate with its private key, as PKCS#12 in base64.</summary>
    public SensitiveString? CertificateData { get; private set; }

    public void ChangeX509Certificate(X509Certificate2 certificate)
    {
        Thumbprint = certificate.Thumbprint;
        CertificateData = new SensitiveString(Convert.ToBase64String(certificate.Export(X509ContentType.Pkcs12)));
    }
}
