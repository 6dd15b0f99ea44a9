namespace Octopus.Core.Model.EnvironmentTags;

/// <summary>A tag (its canonical id, "Tag set/Tag") given to a environment.</summary>
public record EnvironmentTag(string EnvironmentId, string TagId);
