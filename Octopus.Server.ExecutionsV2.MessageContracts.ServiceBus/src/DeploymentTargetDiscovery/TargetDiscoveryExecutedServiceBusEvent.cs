/*
 * Event record reporting that target discovery ran for an action. It carries the deployment and
 * runbook run IDs, the action and target types, the authentication details and the user.
 */
using NServiceBus;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.DeploymentTargetDiscovery;

/// <summary>
/// ActionHandlerDeploymentTargetTypeId is the only member declared nullable.
/// </summary>
public record TargetDiscoveryExecutedServiceBusEvent(string ActionId, DeploymentId DeploymentId, RunbookRunId RunbookRunId, string? ActionHandlerDeploymentTargetTypeId, string ActionType,
    string AuthenticationType, string AuthenticationMethod, UserId UserId) : IEvent;
