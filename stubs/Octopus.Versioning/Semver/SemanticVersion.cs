// Stand-in for Octopus.Versioning (a library of the product's maker, not served): a semantic
// version (major.minor.patch, an optional fourth number, a pre-release label and build metadata).
using System;

namespace Octopus.Versioning.Semver;

public class SemanticVersion : IVersion
{
    public SemanticVersion(string version) : this(SemVerFactory.Parse(version))
    {
    }

    public SemanticVersion(int major, int minor, int patch) : this(major, minor, patch, 0, "", "", null)
    {
    }

    SemanticVersion(SemanticVersion parsed)
        : this(parsed.Major, parsed.Minor, parsed.Patch, parsed.Revision, parsed.Release, parsed.Metadata, parsed.OriginalString)
    {
    }

    internal SemanticVersion(int major, int minor, int patch, int revision, string release, string metadata, string? originalString)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
        Revision = revision;
        Release = release;
        Metadata = metadata;
        OriginalString = originalString ?? Normalized();
    }

    public int Major { get; }
    public int Minor { get; }
    public int Patch { get; }
    public int Revision { get; }
    public string Release { get; }
    public string Metadata { get; }
    public string OriginalString { get; }

    public Version Version => new(Major, Minor, Patch, Revision);

    public int CompareTo(IVersion? other) => VersionComparison.Compare(this, other);
    public int CompareTo(object? obj) => VersionComparison.CompareObject(this, obj);
    public override bool Equals(object? obj) => obj is IVersion other && CompareTo(other) == 0;
    public override int GetHashCode() => VersionComparison.GetHashCode(this);
    public override string ToString() => OriginalString;

    public static bool operator <(SemanticVersion? left, SemanticVersion? right) => VersionComparison.Compare(left, right) < 0;
    public static bool operator >(SemanticVersion? left, SemanticVersion? right) => VersionComparison.Compare(left, right) > 0;

    string Normalized()
        => $"{Major}.{Minor}.{Patch}{(Revision > 0 ? "." + Revision : "")}{(Release.Length > 0 ? "-" + Release : "")}{(Metadata.Length > 0 ? "+" + Metadata : "")}";
}
