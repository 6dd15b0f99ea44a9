namespace Octopus.Core.Model.ProjectTags;

/// <summary>A tag (its canonical id, "Tag set/Tag") given to a project.</summary>
public record ProjectTag(string ProjectId, string TagId);
