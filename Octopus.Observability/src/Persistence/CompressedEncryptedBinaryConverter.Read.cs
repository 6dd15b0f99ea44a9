/*
 * Turns stored bytes back into a string tiny type by undoing each layer in turn.
 */
using System.IO.Compression;
using System.Text;
using Octopus.Core.Security.MasterKey;
using Octopus.TinyTypes;

namespace Octopus.Observability.Persistence
{
    public partial class CompressedEncryptedBinaryConverter<T>
    {
        /// <summary>Reads back what WriteDatabase wrote: the format marker, then the encrypted GZip of the text.</summary>
        static T ReadDatabase(byte[] data, IMasterKeyEncryption encryption)
        {
            // Starts reading after the format marker. Data shorter than FormatHeader.Length gives
            // a negative count, and the MemoryStream constructor throws.
            using var inputStream = new MemoryStream(data, FormatHeader.Length, data.Length - FormatHeader.Length);
            using var decryptionStream = encryption.ReadAsPlaintext(inputStream);
            // The order matters: the bytes are decrypted first, then un-gzipped, then read as
            // UTF-8 text.
            using var gZipStream = new GZipStream(decryptionStream, CompressionMode.Decompress);
            using var reader = new StreamReader(gZipStream, Encoding.UTF8);
            // Wraps the whole decoded string in T.
            return TinyType<string>.Create<T>(reader.ReadToEnd());
        }
    }
}
