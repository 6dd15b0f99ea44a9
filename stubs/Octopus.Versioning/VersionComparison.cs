// Stand-in for Octopus.Versioning (a library of the product's maker, not served): the ordering
// that every version shares. Pre-release labels are compared part by part (split on '.' and '-'):
// numeric parts by value and below text parts, text parts without regard to case, and a label
// that is the start of a longer one sorts first.
using System;
using System.Linq;

namespace Octopus.Versioning;

static class VersionComparison
{
    static readonly char[] LabelSeparators = { '.', '-' };

    public static int Compare(IVersion? x, IVersion? y)
    {
        if (ReferenceEquals(x, y)) return 0;
        if (x is null) return -1;
        if (y is null) return 1;

        var result = x.Major.CompareTo(y.Major);
        if (result == 0) result = x.Minor.CompareTo(y.Minor);
        if (result == 0) result = x.Patch.CompareTo(y.Patch);
        if (result == 0) result = x.Revision.CompareTo(y.Revision);
        return result != 0 ? result : CompareReleases(x.Release, y.Release);
    }

    public static int CompareObject(IVersion self, object? other) => other switch
    {
        null => 1,
        IVersion version => Compare(self, version),
        _ => throw new ArgumentException($"Cannot compare a version with {other.GetType().Name}", nameof(other))
    };

    public static int GetHashCode(IVersion version)
        => HashCode.Combine(version.Major, version.Minor, version.Patch, version.Revision, version.Release.ToUpperInvariant());

    static int CompareReleases(string x, string y)
    {
        if (x.Length == 0 || y.Length == 0) return x.Length == y.Length ? 0 : x.Length == 0 ? 1 : -1;

        var xParts = x.Split(LabelSeparators);
        var yParts = y.Split(LabelSeparators);
        foreach (var (xPart, yPart) in xParts.Zip(yParts))
        {
            var result = CompareLabelParts(xPart, yPart);
            if (result != 0) return result;
        }

        return xParts.Length.CompareTo(yParts.Length);
    }

    static int CompareLabelParts(string x, string y)
    {
        var xNumeric = x.Length > 0 && x.All(char.IsAsciiDigit);
        var yNumeric = y.Length > 0 && y.All(char.IsAsciiDigit);
        if (xNumeric && yNumeric)
        {
            // Compared as digit strings so that no length of number overflows.
            var xDigits = x.TrimStart('0');
            var yDigits = y.TrimStart('0');
            return xDigits.Length != yDigits.Length ? xDigits.Length.CompareTo(yDigits.Length) : string.CompareOrdinal(xDigits, yDigits);
        }

        if (xNumeric != yNumeric) return xNumeric ? -1 : 1;
        return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
    }
}
