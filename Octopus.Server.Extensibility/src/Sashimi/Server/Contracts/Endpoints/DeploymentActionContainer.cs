/*
 * Holds a container image and its feed, with a deep clone and with value equality over both
 * fields.
 */
using System;
using Octopus.Data.Model.Cloning;
using Octopus.Server.MessageContracts.Features.Feeds;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>The container image that a step or health check runs in.</summary>
public class DeploymentActionContainer : IDeepCloneable<DeploymentActionContainer>, IEquatable<DeploymentActionContainer>
{
    public string? Image { get; set; }
    public FeedIdOrName? FeedIdOrName { get; set; }

    public DeploymentActionContainer DeepClone() => new() { Image = Image, FeedIdOrName = FeedIdOrName };

    /// <summary>
    /// Image is compared as an ordinal string; the feed goes through static object.Equals, so two
    /// null feeds count as equal.
    /// </summary>
    public bool Equals(DeploymentActionContainer? other) => other is not null && Image == other.Image && Equals(FeedIdOrName, other.FeedIdOrName);
    public override bool Equals(object? obj) => Equals(obj as DeploymentActionContainer);
    /// <summary>
    /// Hashes the same two fields that Equals compares.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Image, FeedIdOrName);
}
