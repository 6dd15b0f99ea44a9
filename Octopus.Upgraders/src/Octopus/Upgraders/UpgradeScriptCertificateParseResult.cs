/*
 * Immutable result of a certificate parse: the format, whether a private key was present, the
 * BouncyCastle certificate and its chain. The chain defaults to an empty list, so it can be
 * enumerated without a null check.
 */
using System.Collections.Generic;
using Org.BouncyCastle.X509;

namespace Octopus.Upgraders
{
    public class UpgradeScriptCertificateParseResult(
        string format,
        bool hasPrivateKey,
        X509Certificate certificate,
        IEnumerable<X509Certificate> certificateChain = null)
    {
        public string Format { get; } = format;

        public bool HasPrivateKey { get; } = hasPrivateKey;

        public X509Certificate Certificate { get; } = certificate;

        public IEnumerable<X509Certificate> CertificateChain { get; } = certificateChain ?? new List<X509Certificate>();
    }
}
