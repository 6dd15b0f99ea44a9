// Stand-in for Octopus.Versioning (a library of the product's maker, not served): builds versions
// of a given format from their text.
using Octopus.Versioning.Octopus;

namespace Octopus.Versioning;

public static class VersionFactory
{
    static readonly OctopusVersionParser OctopusVersionParser = new();

    public static IVersion CreateOctopusVersion(string input) => OctopusVersionParser.Parse(input);
}
