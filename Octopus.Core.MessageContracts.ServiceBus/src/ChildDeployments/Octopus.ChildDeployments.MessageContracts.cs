/*
 * Lets a message expose its external server task id through one shared property.
 */
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public interface IHaveExternalServerTaskId
    {
        ExternalServerTaskId ExternalId { get; }
    }
}
