using Octopus.Core.Model.Projects;

namespace Octopus.Core.Model.RunbookTags;

/// <summary>A tag (its canonical id, "Tag set/Tag") given to a runbook.</summary>
public record RunbookTag(RunbookIdentifier RunbookId, string TagId);
