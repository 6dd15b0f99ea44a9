/*
 * Adds work notes for deployment events and runbook run events. Each overload takes the execution
 * record and the type of event that occurred.
 */
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public interface IWorkNotesAppender
{
    Task AppendWorkNotes(Deployment deployment, DeploymentEventType eventType, CancellationToken cancellationToken);
    Task AppendWorkNotes(RunbookRun runbookRun, RunbookRunEventType eventType, CancellationToken cancellationToken);
}
