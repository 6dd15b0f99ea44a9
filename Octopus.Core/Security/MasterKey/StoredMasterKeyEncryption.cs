using System.IO;
using System.Security.Cryptography;

namespace Octopus.Core.Security.MasterKey;

/// <summary>
/// AES with a stored master key, or with a key derived from a password. Each ciphertext starts
/// with its own random IV; a password key with a generated salt puts the salt before the IV, so
/// the same password reads it back.
/// </summary>
public class StoredMasterKeyEncryption(byte[] masterKey) : IMasterKeyEncryption
{
    const int SaltLength = 16;
    const int Iterations = 10000;
    static readonly byte[] FixedSalt = new byte[SaltLength];

    string? password;
    bool generateSalt;

    public static StoredMasterKeyEncryption FromPassword(string password, bool generateSalt)
        => new(DeriveKey(password, FixedSalt)) { password = password, generateSalt = generateSalt };

    public Stream WriteCiphertextTo(Stream output, bool leaveOpen = true)
    {
        using var aes = CreateAes();
        if (password != null && generateSalt)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltLength);
            output.Write(salt);
            aes.Key = DeriveKey(password, salt);
        }
        aes.GenerateIV();
        output.Write(aes.IV);
        return new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen);
    }

    public Stream ReadAsPlaintext(Stream input, bool leaveOpen = true)
    {
        using var aes = CreateAes();
        if (password != null && generateSalt)
        {
            var salt = new byte[SaltLength];
            input.ReadExactly(salt);
            aes.Key = DeriveKey(password, salt);
        }
        var iv = new byte[aes.BlockSize / 8];
        input.ReadExactly(iv);
        aes.IV = iv;
        return new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read, leaveOpen);
    }

    static byte[] DeriveKey(string password, byte[] salt)
        => Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);

    Aes CreateAes()
    {
        var aes = Aes.Create();
        aes.Key = masterKey;
        return aes;
    }
}
