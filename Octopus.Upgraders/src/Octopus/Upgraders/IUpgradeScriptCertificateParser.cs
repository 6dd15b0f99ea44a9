/*
 * Reads a certificate from raw bytes and a password, and derives its thumbprint and subject
 * alternative names.
 */
using System.Collections.Generic;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Octopus.Upgraders;

public interface IUpgradeScriptCertificateParser
{
    UpgradeScriptCertificateParseResult Parse(byte[] rawCert, string password);
    string CalculateThumbprint(X509Certificate certificate);
    IEnumerable<string> GetSubjectAlternativeNames(X509Certificate certificate);
}
