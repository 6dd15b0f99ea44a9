/*
 * Lets code read an ActionExecutionId from any message that implements this single-property
 * interface.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface ICanHaveActionExecutionId
    {
        ActionExecutionId ActionExecutionId { get; }
    }
}
