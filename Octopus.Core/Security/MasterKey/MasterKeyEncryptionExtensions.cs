/*
 * Turns the stream-based master key encryption into whole-array calls: ciphertext is collected in
 * a memory buffer, and plaintext is copied out of a decrypting stream into another buffer.
 */
using System.IO;

namespace Octopus.Core.Security.MasterKey;

public static class MasterKeyEncryptionExtensions
{
    public static EncryptedBytes ToCiphertext(this IMasterKeyEncryption encryption, byte[] plaintext)
    {
        using var buffer = new MemoryStream();
        // The inner using disposes the cipher stream before ToArray, so its last block is in the
        // buffer.
        using (var cipher = encryption.WriteCiphertextTo(buffer))
            cipher.Write(plaintext);
        return new EncryptedBytes(buffer.ToArray());
    }

    public static byte[] ToPlaintext(this IMasterKeyEncryption encryption, EncryptedBytes encrypted)
    {
        using var input = new MemoryStream(encrypted.Ciphertext);
        using var plain = encryption.ReadAsPlaintext(input);
        using var output = new MemoryStream();
        plain.CopyTo(output);
        return output.ToArray();
    }
}
