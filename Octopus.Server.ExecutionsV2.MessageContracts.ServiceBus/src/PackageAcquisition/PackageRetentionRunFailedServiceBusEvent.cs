/*
 * Event reporting that a package retention run failed for a process and step execution, carrying
 * the error text and the moment of failure.
 */
using NodaTime;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

[MessageContract]
public class PackageRetentionRunFailedServiceBusEvent(
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    string errorMessage,
    Instant failedAt
)
    : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public string ErrorMessage { get; } = errorMessage;
    /// <summary>
    /// FailedAt is a NodaTime Instant, a point on the global timeline with no time zone attached.
    /// </summary>
    public Instant FailedAt { get; } = failedAt;
}
