/*
 * Produces text for ITSM changes: a short description for an execution context and event
 * descriptions for deployments and runbook runs.
 */
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Extensibility.ITSM.Core;

public interface IChangeDescriptionGenerator
{
    string GenerateShortDescription(ItsmExecutionContext context);
    string GenerateDeploymentEventDescription(ItsmExecutionContext context, DeploymentEventType eventType);
    string GenerateRunbookRunEventDescription(ItsmExecutionContext context, RunbookRunEventType eventType);
}
