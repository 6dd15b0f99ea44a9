using System;
using System.IO;
using System.Text;
using Octopus.Core.Security.MasterKey;

namespace Octopus.Upgraders;

/// <summary>
/// Script encryption with a master key: the database's for database upgrades, one made from the
/// import password for export sets. Strings are UTF-8, and ciphertext strings base64.
/// </summary>
public class UpgradeScriptEncryption(IMasterKeyEncryption masterKeyEncryption) : IUpgradeScriptEncryption
{
    public string Encrypt(string plaintext)
    {
        using var output = new MemoryStream();
        using (var encrypting = CreateEncryptingStream(output))
            encrypting.Write(Encoding.UTF8.GetBytes(plaintext));
        return Convert.ToBase64String(output.ToArray());
    }

    public string Decrypt(string ciphertext)
    {
        using var decrypting = CreateDecryptingStream(new MemoryStream(Convert.FromBase64String(ciphertext)));
        using var reader = new StreamReader(decrypting, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    public Stream CreateEncryptingStream(Stream output) => masterKeyEncryption.WriteCiphertextTo(output);

    public Stream CreateDecryptingStream(Stream input) => masterKeyEncryption.ReadAsPlaintext(input);
}
