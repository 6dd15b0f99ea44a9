using System.IO;
using System.Security.Cryptography;

namespace Octopus.Core.Security.MasterKey;

/// <summary>
/// AES with a stored master key. Each ciphertext starts with its own random IV.
/// </summary>
public class StoredMasterKeyEncryption(byte[] masterKey) : IMasterKeyEncryption
{
    public Stream WriteCiphertextTo(Stream output, bool leaveOpen = true)
    {
        using var aes = CreateAes();
        aes.GenerateIV();
        output.Write(aes.IV);
        return new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen);
    }

    public Stream ReadAsPlaintext(Stream input, bool leaveOpen = true)
    {
        using var aes = CreateAes();
        var iv = new byte[aes.BlockSize / 8];
        input.ReadExactly(iv);
        aes.IV = iv;
        return new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read, leaveOpen);
    }

    Aes CreateAes()
    {
        var aes = Aes.Create();
        aes.Key = masterKey;
        return aes;
    }
}
