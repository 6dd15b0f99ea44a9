using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks;

/// <summary>The runbook of the name given, as the project's Git repository holds it at the ref given.</summary>
public record GetRunbookByNameInGitRequestV1(ProjectName ProjectName, RunbookName RunbookName, GitUnknownRef GitRef) : IRequest<GetRunbookByNameInGitRequestV1, GetRunbookByNameInGitResponseV1>;
