// Stand-in for Octopus.Versioning (a library of the product's maker, not served): a parsed
// version of any format, ordered against any other. The numeric parts come first, then a
// version without a pre-release label sorts above one with a label; build metadata is ignored.
using System;

namespace Octopus.Versioning;

public interface IVersion : IComparable<IVersion>, IComparable
{
    int Major { get; }
    int Minor { get; }
    int Patch { get; }
    int Revision { get; }

    /// <summary>The pre-release label, empty when there is none.</summary>
    string Release { get; }

    /// <summary>The build metadata, empty when there is none.</summary>
    string Metadata { get; }

    /// <summary>The text the version was parsed from, or its normal form when it was built from numbers.</summary>
    string OriginalString { get; }
}
