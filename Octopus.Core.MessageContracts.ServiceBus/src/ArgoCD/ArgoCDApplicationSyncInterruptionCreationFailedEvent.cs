/*
 * Event raised when an ArgoCD sync interruption could not be created; it carries the owning server
 * task, the space, the external id and an error message. Each property is set once from the
 * primary constructor parameter of the same name and has no setter.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ArgoCD;

/// <summary>
/// The MessageContract attribute marks this class as a service bus message type; IHaveServerTaskId
/// and IHaveSpaceId let shared handling code read the task and space without knowing the concrete
/// event.
/// </summary>
[MessageContract]
public class ArgoCDApplicationSyncInterruptionCreationFailedEvent(
    ServerTaskId serverTaskId,
    SpaceId spaceId,
    ExternalVerifyArgoCDApplicationHealthyId externalId,
    string errorMessage
) : IEvent, IHaveServerTaskId, IHaveSpaceId
{
    public ServerTaskId ServerTaskId { get; } = serverTaskId;
    public SpaceId SpaceId { get; } = spaceId;
    public ExternalVerifyArgoCDApplicationHealthyId ExternalId { get; } = externalId;
    public string ErrorMessage { get; } = errorMessage;
}
