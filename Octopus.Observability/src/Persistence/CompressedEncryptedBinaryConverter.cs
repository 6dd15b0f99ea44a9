/*
 * EF Core value converter that stores a string tiny type as bytes: a one-byte format header
 * written in clear, followed by the UTF-8 text compressed with gzip and then encrypted with the
 * master key.
 */
using System.IO.Compression;
using System.Text;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Octopus.Core.Security.MasterKey;
using Octopus.TinyTypes;

namespace Octopus.Observability.Persistence
{
    public partial class CompressedEncryptedBinaryConverter<T> : ValueConverter<T, byte[]> where T : TinyType<string>
    {
        private static readonly byte[] FormatHeader = new byte[1];

        /// <summary>
        /// The encryption service is captured in both conversion lambdas, so EF Core can call them
        /// without any other state.
        /// </summary>
        public CompressedEncryptedBinaryConverter(IMasterKeyEncryption encryption) :
            base(v => WriteDatabase(v, encryption),
                 v => ReadDatabase(v, encryption))
        { }

        static byte[] WriteDatabase(T data, IMasterKeyEncryption encryption)
        {
            using var outputStream = new MemoryStream();

            outputStream.Write(FormatHeader);

            // Disposal closes gzip first, flushing its final block into the encryption stream, and
            // only then disposes the encryption stream; leaveOpen true stops gzip from disposing
            // that stream itself. ToArray runs after both are closed, so no trailing bytes are
            // lost.
            using (var encryptionStream = encryption.WriteCiphertextTo(outputStream))
            using (var gZipStream = new GZipStream(encryptionStream, CompressionLevel.Optimal, true))
            {
                gZipStream.Write(Encoding.UTF8.GetBytes(data.Value));
            }

            return outputStream.ToArray();
        }
    }
}
