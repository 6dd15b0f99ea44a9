using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

/// <summary>The snapshot template of a runbook kept in Git, from its process at the ref given.</summary>
public record GenerateRunbookSnapshotTemplateInGitRequest(SpaceId SpaceId, ProjectId ProjectId, RunbookId RunbookId, GitUnknownRef GitRef)
    : IRequest<GenerateRunbookSnapshotTemplateInGitRequest, GenerateRunbookSnapshotTemplateInGitResponse>;
