namespace Octopus.Core.Model.RunbookTags;

/// <summary>A tag (its canonical id, "Tag set/Tag") given to a runbook.</summary>
public record RunbookTag(string RunbookId, string TagId);
