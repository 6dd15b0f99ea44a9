using System;
using System.Security.Cryptography.X509Certificates;
using Serilog;

namespace Octopus.Shared.Security.Certificates;

/// <summary>Reads a certificate (with its private key) from its base64 PKCS#12 form.</summary>
public static class CertificateEncoder
{
    public static X509Certificate2 FromBase64String(string base64, ILogger logger)
    {
        logger.Debug("Reading a certificate from its base64 form");
        return X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(base64), null, X509KeyStorageFlags.Exportable);
    }
}
