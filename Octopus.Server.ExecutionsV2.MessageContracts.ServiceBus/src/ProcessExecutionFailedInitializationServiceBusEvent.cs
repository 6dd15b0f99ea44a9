/*
 * NServiceBus event reporting a process execution whose initialization failed. It carries the
 * server task id, the creation and completion instants, the execution id and a failure reason.
 * Unlike the completed event, it has no flag derived from the reason text.
 */
using System.Diagnostics;
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [DebuggerDisplay("FailureReason: {" + nameof(FailureReason) + "}")]
    [MessageContract]
    public class ProcessExecutionFailedInitializationServiceBusEvent(
        ServerTaskId serverTaskId,
        Instant completedAt,
        Instant createdAt,
        ProcessExecutionId processExecutionId,
        string failureReason)
        : IEvent, IHaveProcessExecutionId
    {
        public ServerTaskId ServerTaskId { get; } = serverTaskId;
        public Instant CompletedAt { get; } = completedAt;

        public Instant CreatedAt { get; } = createdAt;
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        /// <summary>
        /// Stored as given; nothing here checks that it is non-empty.
        /// </summary>
        public string FailureReason { get; } = failureReason;
    }
}
