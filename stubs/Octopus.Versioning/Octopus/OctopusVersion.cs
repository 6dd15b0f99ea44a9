// Stand-in for Octopus.Versioning (a library of the product's maker, not served): a release
// version in the lenient format that releases are given, read by OctopusVersionParser.
using System;

namespace Octopus.Versioning.Octopus;

public class OctopusVersion : IVersion
{
    internal OctopusVersion(string prefix, int major, int minor, int patch, int revision, string release, string metadata, string originalString)
    {
        Prefix = prefix;
        Major = major;
        Minor = minor;
        Patch = patch;
        Revision = revision;
        Release = release;
        Metadata = metadata;
        OriginalString = originalString;
    }

    /// <summary>The letter before the numbers ("v" in "v1.2.3"), empty when there is none.</summary>
    public string Prefix { get; }
    public int Major { get; }
    public int Minor { get; }
    public int Patch { get; }
    public int Revision { get; }
    public string Release { get; }
    public string Metadata { get; }
    public string OriginalString { get; }

    public int CompareTo(IVersion? other) => VersionComparison.Compare(this, other);
    public int CompareTo(object? obj) => VersionComparison.CompareObject(this, obj);
    public override bool Equals(object? obj) => obj is IVersion other && CompareTo(other) == 0;
    public override int GetHashCode() => VersionComparison.GetHashCode(this);
    public override string ToString() => OriginalString;
}
