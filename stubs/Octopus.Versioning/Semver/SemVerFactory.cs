// Stand-in for Octopus.Versioning (a library of the product's maker, not served): reads semantic
// versions. Strictly, a version is major.minor.patch with no leading zeros; otherwise one to four
// numbers are taken and the missing ones are 0. Either way an optional pre-release label
// (after '-') and build metadata (after '+') of dot-separated alphanumeric parts may follow.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Octopus.Versioning.Semver;

public static class SemVerFactory
{
    const string Label = @"[0-9A-Za-z-]+(?:\.[0-9A-Za-z-]+)*";
    const string Suffix = @"(?:-(?<release>" + Label + @"))?(?:\+(?<metadata>" + Label + @"))?$";

    static readonly Regex Strict = new(
        @"^(?<major>0|[1-9]\d*)\.(?<minor>0|[1-9]\d*)\.(?<patch>0|[1-9]\d*)" + Suffix, RegexOptions.CultureInvariant);

    static readonly Regex Lenient = new(
        @"^(?<major>\d+)(?:\.(?<minor>\d+))?(?:\.(?<patch>\d+))?(?:\.(?<revision>\d+))?" + Suffix, RegexOptions.CultureInvariant);

    public static SemanticVersion Parse(string? version, bool strict = true)
    {
        var text = (version ?? "").Trim();
        var match = (strict ? Strict : Lenient).Match(text);
        if (!match.Success)
            throw new ArgumentException($"'{version}' is not a valid semantic version", nameof(version));

        return new SemanticVersion(
            Number(match.Groups["major"]), Number(match.Groups["minor"]), Number(match.Groups["patch"]), Number(match.Groups["revision"]),
            match.Groups["release"].Value, match.Groups["metadata"].Value, text);
    }

    static int Number(Group group)
        => !group.Success ? 0
            : int.TryParse(group.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? value
            : throw new ArgumentException($"'{group.Value}' is too large for a version number");
}
