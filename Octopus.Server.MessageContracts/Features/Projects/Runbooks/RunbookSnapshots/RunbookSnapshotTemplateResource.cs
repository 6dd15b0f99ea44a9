using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Projects.Releases;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

/// <summary>What a snapshot of a runbook would need chosen: its steps' packages and Git resources.</summary>
public class RunbookSnapshotTemplateResource
{
    public List<ReleaseTemplatePackage> Packages { get; init; } = new();
    public List<ReleaseTemplateGitResource> GitResources { get; init; } = new();
}
