using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

/// <summary>Runs a runbook kept in Git, at the ref given, once for each run, with the package versions and Git refs selected.</summary>
public class RunGitRunbookCommand(SpaceId spaceId, ProjectId projectId, GitUnknownRef gitRef, RunbookId runbookId, RunGitRunbookRun[] runs) : ICommand<RunGitRunbookCommand, RunGitRunbookResponse>
{
    public SpaceId SpaceId { get; } = spaceId;
    public ProjectId ProjectId { get; } = projectId;
    public GitUnknownRef GitRef { get; } = gitRef;
    public RunbookId RunbookId { get; } = runbookId;
    public RunGitRunbookRun[] Runs { get; } = runs;
    public List<SelectedPackage> SelectedPackages { get; set; } = new();
    public List<SelectedGitResource> SelectedGitResources { get; set; } = new();
}
