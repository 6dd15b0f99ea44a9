using System;
using System.Text;

namespace Octopus.Core.Extensions;

public static class StringExtensions
{
    /// <summary>The string's UTF-8 bytes in base64, as HTTP Basic credentials are sent.</summary>
    public static string ToBase64(this string value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

    /// <summary>The member of the enum named by the string (case ignored).</summary>
    public static TEnum ToEnum<TEnum>(this string value) where TEnum : struct, Enum => Enum.Parse<TEnum>(value, true);

    /// <summary>A LIKE pattern matching the value anywhere, its wildcard characters taken literally.</summary>
    public static string ToLikeParameter(this string value)
        => "%" + value.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]") + "%";
}
