using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Octopus.Shared.Util;

public static class SlugGenerator
{
    /// <summary>
    /// Lower case, runs of anything but letters and digits turned into one dash, no dash at either
    /// end, then made unique against the slugs in use.
    /// </summary>
    public static string GenerateSlug(string input, Func<string, bool> isInUse)
    {
        var value = (input ?? string.Empty).ToLowerInvariant();
        value = new string(value.Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray());
        value = Regex.Replace(value, "-+", "-").Trim('-');
        return Uniquifier.UniquifyString(value, isInUse);
    }
}
