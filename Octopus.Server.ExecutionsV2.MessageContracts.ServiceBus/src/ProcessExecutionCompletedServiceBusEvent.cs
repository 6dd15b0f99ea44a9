/*
 * NServiceBus event raised when a process execution completes. It carries the server task id, the
 * creation and completion instants, the task's correlation id, the execution plan persistence
 * details, the error text, and whether that error came from cancellation. Every value is fixed at
 * construction. Success or failure is not stored; it is derived from the error text.
 */
using System.Diagnostics;
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.ExecutionUpdated;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [DebuggerDisplay("FailureEncountered: {" + nameof(FailureEncountered) + "}")]
    [MessageContract]
    public class ProcessExecutionCompletedServiceBusEvent(
        ServerTaskId serverTaskId,
        Instant completedAt,
        Instant createdAt,
        CorrelationId serverTaskCorrelationId,
        ExecutionPlanPersistenceDetailsDto executionPlanPersistenceDetailsDto,
        string errorMessage,
        bool isCancellationError,
        ProcessExecutionId processExecutionId)
        : IEvent, IHaveProcessExecutionId
    {
        public ServerTaskId ServerTaskId { get; } = serverTaskId;
        public Instant CompletedAt { get; } = completedAt;
        public Instant CreatedAt { get; } = createdAt;
        public CorrelationId ServerTaskCorrelationId { get; } = serverTaskCorrelationId;
        public ExecutionPlanPersistenceDetailsDto ExecutionPlanPersistenceDetailsDto { get; } = executionPlanPersistenceDetailsDto;
        public string ErrorMessage { get; } = errorMessage;
        public bool IsCancellationError { get; } = isCancellationError;
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;

        /// <summary>
        /// True when ErrorMessage has any non-whitespace character, so null, empty or blank text
        /// such as "  " reads as success. IsCancellationError is not consulted, so a cancellation
        /// that has a message also reads as a failure.
        /// </summary>
        public bool FailureEncountered => !string.IsNullOrWhiteSpace(ErrorMessage);
    }
}
