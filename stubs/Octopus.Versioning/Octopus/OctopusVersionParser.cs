// Stand-in for Octopus.Versioning (a library of the product's maker, not served): reads a release
// version in the lenient format: an optional "v", one to four numbers split by dots, then an
// optional pre-release label after '-' and optional build metadata after '+', e.g. "v1.2",
// "2024.1.5.12" or "1.0.0-feature-x.3+sha.abc". Missing numbers are 0.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Octopus.Versioning.Octopus;

public class OctopusVersionParser
{
    static readonly Regex Format = new(
        @"^(?<prefix>[vV])?(?<major>\d+)(?:\.(?<minor>\d+))?(?:\.(?<patch>\d+))?(?:\.(?<revision>\d+))?(?:-(?<release>[0-9A-Za-z._-]+))?(?:\+(?<metadata>[0-9A-Za-z._-]+))?$",
        RegexOptions.CultureInvariant);

    public OctopusVersion Parse(string? input)
        => TryParse(input, out var version) ? version : throw new ArgumentException($"'{input}' is not a valid version string", nameof(input));

    public bool TryParse(string? input, [NotNullWhen(true)] out OctopusVersion? version)
    {
        version = null;
        var match = Format.Match((input ?? "").Trim());
        if (!match.Success) return false;

        if (!TryNumber(match.Groups["major"], out var major) || !TryNumber(match.Groups["minor"], out var minor) ||
            !TryNumber(match.Groups["patch"], out var patch) || !TryNumber(match.Groups["revision"], out var revision))
            return false;

        version = new OctopusVersion(match.Groups["prefix"].Value, major, minor, patch, revision, match.Groups["release"].Value, match.Groups["metadata"].Value, input!);
        return true;
    }

    static bool TryNumber(Group group, out int value)
    {
        value = 0;
        return !group.Success || int.TryParse(group.Value, NumberStyles.None, CultureInfo.InvariantCulture, out value);
    }
}
