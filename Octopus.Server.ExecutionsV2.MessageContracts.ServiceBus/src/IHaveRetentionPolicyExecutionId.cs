/*
 * Exposes a RetentionPolicyExecutionId; the explicit public modifier matches what interface
 * members already have by default.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IHaveRetentionPolicyExecutionId
    {
        public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; }
    }
}
