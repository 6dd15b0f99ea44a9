/*
 * Exposes a ProcessExecutionId; the OIDC token side effect and both of its events implement it.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IHaveProcessExecutionId
    {
        ProcessExecutionId ProcessExecutionId { get; }
    }
}
