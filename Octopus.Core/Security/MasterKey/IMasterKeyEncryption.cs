using System.IO;

namespace Octopus.Core.Security.MasterKey;

/// <summary>
/// Encrypts with the server's master key. Each returned stream must be disposed to complete (or
/// check) the last block.
/// </summary>
public interface IMasterKeyEncryption
{
    Stream WriteCiphertextTo(Stream output, bool leaveOpen = true);
    Stream ReadAsPlaintext(Stream input, bool leaveOpen = true);
}
