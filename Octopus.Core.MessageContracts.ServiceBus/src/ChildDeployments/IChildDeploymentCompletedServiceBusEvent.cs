using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    /// <summary>
    /// A child deployment has finished, one way or another; told to the parent task that waits for it.
    /// </summary>
    public interface IChildDeploymentCompletedServiceBusEvent : NServiceBus.IEvent, IHaveExternalServerTaskId, IHaveServerTaskId, IHaveSpaceId
    {
        ServerTaskId ParentServerTaskId { get; }
    }
}
