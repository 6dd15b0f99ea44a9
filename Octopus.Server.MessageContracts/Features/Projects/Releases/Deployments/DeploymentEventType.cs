/*
 * Kinds of deployment change that a DeploymentEvent reports. By declaration order Queued is zero,
 * so it is the enum's default value.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

/// <summary>What happened to a deployment.</summary>
public enum DeploymentEventType
{
    Queued,
    Started,
    Completed,
    Failed,
    Cancelled,
    Resumed,
    RequiresManualIntervention,
    FailedWithGuidedGuidance
}
