/*
 * Exposes a MachineExecutionId; both OIDC events and the OIDC token side effect implement it.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface ICanHaveMachineExecutionId
    {
        MachineExecutionId MachineExecutionId { get; }
    }
}
