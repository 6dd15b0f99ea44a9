using System.IO;
using System.Linq;

namespace Octopus.Core.Validation;

/// <summary>A name usable as one segment of a path: not empty, not "." or "..", with no invalid or separator characters.</summary>
public static class PathSegmentValidator
{
    public static bool IsValid(string? segment)
        => !string.IsNullOrWhiteSpace(segment)
           && segment != "." && segment != ".."
           && segment.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
           && segment.IndexOfAny(['/', '\\']) < 0;

    /// <summary>The name with every character not allowed in a path segment replaced by '_' (and "." or ".." made "_").</summary>
    public static string MakeValid(string segment)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat(['/', '\\']).ToHashSet();
        var valid = new string(segment.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        return valid is "." or ".." ? "_" : valid;
    }
}
