/*
 * Success counterpart of the retention failure event: the same process and step ids, with a
 * completion instant in place of an error message.
 */
using NodaTime;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

[MessageContract]
public class PackageRetentionRunSucceededServiceBusEvent(
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    Instant completedAt
)
    : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    /// <summary>
    /// Each property is copied once from its primary constructor parameter and has no setter.
    /// </summary>
    public Instant CompletedAt { get; } = completedAt;
}
