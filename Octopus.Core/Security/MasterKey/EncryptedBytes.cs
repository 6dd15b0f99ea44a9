namespace Octopus.Core.Security.MasterKey;

/// <summary>Bytes encrypted with a master key, as documents hold them.</summary>
public class EncryptedBytes(byte[] ciphertext)
{
    public byte[] Ciphertext { get; private set; } = ciphertext;
}
