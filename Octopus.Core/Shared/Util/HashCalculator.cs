using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Octopus.Shared.Util;

/// <summary>SHA-256 of text (as UTF-8) or of a stream, as lower-case hex.</summary>
public static class HashCalculator
{
    public static string Hash(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    public static string Hash(Stream stream) => Convert.ToHexStringLower(SHA256.HashData(stream));
}
