/*
 * Converts JSON tokens to Zstandard-compressed UTF-8 bytes at level 3 and back to text. No byte
 * order mark is written or expected, so the decompressed string starts with the JSON itself.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZstdSharp;

namespace Octopus.Upgraders;

public static class ZstdCompressionHelper
{
    static Encoding EncodingForCompressedText => new UTF8Encoding(false);

    public static string DecompressBytes(byte[] compressedBytes)
    {
        using var outputMemoryStream = new MemoryStream(compressedBytes);

        // Setting 'leaveOpen' to 'true' to allow inner streams to be disposed (i.e. Stream Reader / Zstd Compression Stream / Memory Stream)
        using var decompressStream = new DecompressionStream(outputMemoryStream, leaveOpen: true);

        using var tStreamReader = new StreamReader(decompressStream, EncodingForCompressedText);

        return tStreamReader.ReadToEnd();
    }

    public static byte[] CompressJsonToken(JToken jsonToken)
    {
        using var outputMemoryStream = new MemoryStream();

        // The inner block must end before ToArray, so the compression stream is disposed and
        // flushes its final data; leaveOpen keeps the memory stream readable after that.
        using (var compressStream = new CompressionStream(outputMemoryStream, 3, leaveOpen: true))
        using (var streamWriter = new StreamWriter(compressStream, EncodingForCompressedText))
        {
            streamWriter.Write(JsonConvert.SerializeObject(jsonToken, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
        }

        return outputMemoryStream.ToArray();
    }
}
