using System;
using System.Text;

namespace Octopus.Core.Extensions;

public static class StringExtensions
{
    /// <summary>The string's UTF-8 bytes in base64, as HTTP Basic credentials are sent.</summary>
    public static string ToBase64(this string value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
}
