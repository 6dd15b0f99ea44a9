using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Octopus.Server.MessageContracts.Features.Feeds;

namespace Octopus.Server.Extensibility.HostServices.Model;

/// <summary>A package that an action refers to; the primary package has no name.</summary>
public class PackageReference
{
    public string? Name { get; init; }
    public string? PackageId { get; set; }
    public string? FeedId { get; set; }

    /// <summary>The feed, as the id (or name) kept in <see cref="FeedId"/>.</summary>
    [JsonIgnore]
    public FeedIdOrName? FeedIdOrName { get => FeedId.ToFeedIdOrName(); set => FeedId = value?.Value; }
    public bool IsPrimaryPackage => string.IsNullOrEmpty(Name);
    public IDictionary<string, string> Properties { get; init; } = new Dictionary<string, string>();

    /// <summary>A package chosen when a release is created, or one whose choice is deferred until the step runs.</summary>
    public PackageSelectionMode GetSelectionMode()
        => Properties.TryGetValue("SelectionMode", out var mode) && Enum.TryParse<PackageSelectionMode>(mode, true, out var parsed) ? parsed : PackageSelectionMode.Immediate;

    public bool NameMatches(string name) => string.Equals(Name ?? "", name ?? "", StringComparison.Ordinal);
}
