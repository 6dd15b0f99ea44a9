/*
 * Encrypts text with the master key into attachments and decrypts it back, both sides using UTF-8,
 * for the manifest and patch repositories.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence;
using Octopus.Core.Security.MasterKey;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Text kept in the attachment store, encrypted with the master key.</summary>
static class EncryptedAttachmentText
{
    public static async Task Write(IAttachmentStore store, IMasterKeyEncryption encryption, string key, string text, CancellationToken cancellationToken)
    {
        using var ciphertext = new MemoryStream();
        // The encrypting stream has its own using block so that it is disposed, finishing its
        // output into the buffer, before the buffer is rewound and saved.
        await using (var encrypting = encryption.WriteCiphertextTo(ciphertext))
            await encrypting.WriteAsync(Encoding.UTF8.GetBytes(text), cancellationToken);
        // The writes left the position at the end of the ciphertext; it goes back to the start for
        // the store to read it.
        ciphertext.Position = 0;
        await store.Save(key, ciphertext, cancellationToken);
    }

    public static async Task<string?> TryRead(IAttachmentStore store, IMasterKeyEncryption encryption, string key, CancellationToken cancellationToken)
    {
        // A missing attachment gives null rather than an error.
        if (!store.Exists(key))
            return null;
        await using var content = store.Get(key);
        await using var plaintext = encryption.ReadAsPlaintext(content, false);
        using var reader = new StreamReader(plaintext, Encoding.UTF8);
        return await reader.ReadToEndAsync(cancellationToken);
    }
}
