using System.IO;

namespace Octopus.Core.Validation;

/// <summary>A name usable as one segment of a path: not empty, not "." or "..", with no invalid or separator characters.</summary>
public static class PathSegmentValidator
{
    public static bool IsValid(string? segment)
        => !string.IsNullOrWhiteSpace(segment)
           && segment != "." && segment != ".."
           && segment.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
           && segment.IndexOfAny(['/', '\\']) < 0;
}
