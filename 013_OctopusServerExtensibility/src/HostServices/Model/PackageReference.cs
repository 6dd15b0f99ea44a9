using System;
using System.Collections.Generic;

namespace Octopus.Server.Extensibility.HostServices.Model;

/// <summary>A package that an action refers to; the primary package has no name.</summary>
public class PackageReference
{
    public string? Name { get; init; }
    public string? PackageId { get; init; }
    public string? FeedId { get; init; }
    public bool IsPrimaryPackage => string.IsNullOrEmpty(Name);
    public IDictionary<string, string> Properties { get; init; } = new Dictionary<string, string>();

    public bool NameMatches(string name) => string.Equals(Name ?? "", name ?? "", StringComparison.Ordinal);
}
