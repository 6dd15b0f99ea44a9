using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    /// <summary>
    /// The outcome of asking for a child deployment: created, skipped, not to be deployed, or failed to create.
    /// </summary>
    public interface IChildDeploymentCreationOutcomeServiceBusEvent : NServiceBus.IEvent, IHaveExternalServerTaskId, IHaveServerTaskId, IHaveSpaceId
    {
        ServerTaskId ParentServerTaskId { get; }
    }
}
