/*
 * Turns raw certificate bytes into a parse result by trying formats in a fixed order: PEM when the
 * text opens with a BEGIN header, then PKCS#12 when the bytes parse as a PFX structure, and
 * otherwise a single DER certificate. Each path reports a format name, whether a private key was
 * seen, the first certificate, and the rest as its chain. The thumbprint and
 * subject-alternative-name helpers take a certificate from such a result. No state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Octopus.Upgraders;

/// <summary>
/// Reads stored certificates for upgrade scripts: PKCS#12 (with its password), PEM (certificates and
/// an optional, possibly encrypted, private key) or a single DER certificate.
/// </summary>
public class UpgradeScriptCertificateParser : IUpgradeScriptCertificateParser
{
    public UpgradeScriptCertificateParseResult Parse(byte[] rawCert, string password)
    {
        // Only the first 64 bytes are decoded, or fewer for a shorter input, and leading
        // whitespace is trimmed, so a PEM file with blank lines or spaces before its header is
        // still read as PEM.
        if (Encoding.ASCII.GetString(rawCert, 0, Math.Min(rawCert.Length, 64)).TrimStart().StartsWith("-----BEGIN"))
            return ParsePem(rawCert, password);

        // Data that is neither PEM nor a PFX structure falls through to the DER reader.
        if (IsPkcs12(rawCert))
            return ParsePkcs12(rawCert, password);

        // A null from the reader, meaning no certificate was found, becomes a FormatException.
        var certificate = new X509CertificateParser().ReadCertificate(rawCert)
                          ?? throw new FormatException("The certificate data is not PKCS#12, PEM or DER.");
        return new UpgradeScriptCertificateParseResult("Der", false, certificate);
    }

    /// <summary>
    /// SHA-1 over the DER encoding, written as upper-case hex with no separators, so the 20-byte
    /// digest gives 40 characters.
    /// </summary>
    public string CalculateThumbprint(X509Certificate certificate)
        => Convert.ToHexString(DigestUtilities.CalculateDigest("SHA1", certificate.GetEncoded()));

    public IEnumerable<string> GetSubjectAlternativeNames(X509Certificate certificate)
    {
        var names = certificate.GetSubjectAlternativeNames();
        // A certificate with no alternative names yields an empty sequence, not an error.
        if (names == null)
            yield break;

        foreach (var name in names)
        {
            // The first element of each entry is its X.509 GeneralName tag. The four common tags
            // get labels and any other tag is shown as its number, so a DNS name example.com
            // yields DNS:example.com and a tag-4 entry yields 4: followed by its value.
            var kind = Convert.ToInt32(name[0]) switch
            {
                1 => "Email",
                2 => "DNS",
                6 => "URI",
                7 => "IP Address",
                var other => other.ToString()
            };
            yield return $"{kind}:{name[1]}";
        }
    }

    static bool IsPkcs12(byte[] rawCert)
    {
        try
        {
            // Any exception while reading the ASN.1 or building the PFX counts as not PKCS#12, so
            // truncated or other binary data goes on to the DER reader.
            Pfx.GetInstance(Asn1Object.FromByteArray(rawCert));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static UpgradeScriptCertificateParseResult ParsePkcs12(byte[] rawCert, string password)
    {
        var store = new Pkcs12StoreBuilder().Build();
        // A null password is used as an empty one.
        store.Load(new MemoryStream(rawCert), (password ?? string.Empty).ToCharArray());

        var aliases = store.Aliases.ToList();
        // The first alias in the store's order that holds a key decides the result, which then
        // reports HasPrivateKey as true.
        var keyAlias = aliases.FirstOrDefault(store.IsKeyEntry);
        if (keyAlias != null)
        {
            // When the store has no chain for that alias, its own certificate becomes a one-item
            // chain. chain[0] is the key's certificate and the rest become the chain.
            var chain = store.GetCertificateChain(keyAlias)?.Select(e => e.Certificate).ToList()
                        ?? new List<X509Certificate> { store.GetCertificate(keyAlias).Certificate };
            return new UpgradeScriptCertificateParseResult("Pkcs12", true, chain[0], chain.Skip(1));
        }

        // Without a key entry, every certificate entry is used, with the first as the certificate.
        // A store with none is a FormatException.
        var certificates = aliases.Where(store.IsCertificateEntry).Select(a => store.GetCertificate(a).Certificate).ToList();
        if (certificates.Count == 0)
            throw new FormatException("The PKCS#12 data holds no certificate.");
        return new UpgradeScriptCertificateParseResult("Pkcs12", false, certificates[0], certificates.Skip(1));
    }

    static UpgradeScriptCertificateParseResult ParsePem(byte[] rawCert, string password)
    {
        var certificates = new List<X509Certificate>();
        var hasPrivateKey = false;

        using var reader = new PemReader(new StreamReader(new MemoryStream(rawCert)), new PasswordFinder(password));
        object item;
        // Reads every PEM object to the end. Objects other than certificates and private keys,
        // such as a lone public key, are skipped.
        while ((item = reader.ReadObject()) != null)
        {
            switch (item)
            {
                case X509Certificate certificate:
                    certificates.Add(certificate);
                    break;
                // A key pair or a private key marks the result as holding a private key.
                case AsymmetricCipherKeyPair:
                case AsymmetricKeyParameter { IsPrivate: true }:
                    hasPrivateKey = true;
                    break;
            }
        }

        if (certificates.Count == 0)
            throw new FormatException("The PEM data holds no certificate.");
        // Certificates keep their order in the file: the first is the result's certificate and the
        // rest its chain.
        return new UpgradeScriptCertificateParseResult("Pem", hasPrivateKey, certificates[0], certificates.Skip(1));
    }

    /// <summary>
    /// Supplies the password to PemReader when it meets an encrypted object, giving a null password
    /// as empty.
    /// </summary>
    class PasswordFinder(string password) : IPasswordFinder
    {
        public char[] GetPassword() => (password ?? string.Empty).ToCharArray();
    }
}
