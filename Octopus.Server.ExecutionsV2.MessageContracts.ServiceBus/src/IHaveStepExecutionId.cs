/*
 * Exposes a StepExecutionId; all three OIDC message types implement it.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IHaveStepExecutionId
    {
        StepExecutionId StepExecutionId { get; }
    }
}
