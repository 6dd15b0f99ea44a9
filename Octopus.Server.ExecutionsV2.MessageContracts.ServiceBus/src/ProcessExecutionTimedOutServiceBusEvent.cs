/*
 * NServiceBus event raised when a process execution times out. It carries the execution id, the
 * instant it was last modified, the timeout duration and the overdue duration. It also implements
 * the IWasUnresponsive and IExecutionsBroadcastMessage interfaces.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ProcessExecutionTimedOutServiceBusEvent(
        ProcessExecutionId processExecutionId,
        Instant lastModified,
        Duration timeoutDuration,
        Duration overdueDuration)
        : IEvent, IHaveProcessExecutionId, IWasUnresponsive, IExecutionsBroadcastMessage
    {
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        public Instant LastModified { get; } = lastModified;
        public Duration TimeoutDuration { get; } = timeoutDuration;
        /// <summary>
        /// Supplied by the sender; it is not computed here from LastModified and TimeoutDuration.
        /// </summary>
        public Duration OverdueDuration { get; } = overdueDuration;
    }
}
