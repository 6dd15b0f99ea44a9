/*
 * Builds a runbook run plan for a Git reference asynchronously, given the space, the project, the
 * runbook, a mediator for lookups and a cancellation token.
 */
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public interface IGitRunbookRunPlanBuilder
    {
        Task<GitRunbookRunPlan> Build(SpaceId spaceId, IMediator mediator, ProjectResource project, RunbookResource runbook, GitUnknownRef gitReference, CancellationToken cancellationToken);
    }
}
