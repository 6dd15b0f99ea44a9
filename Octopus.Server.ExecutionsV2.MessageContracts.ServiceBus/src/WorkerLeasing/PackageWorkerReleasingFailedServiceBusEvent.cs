/*
 * Defines the NServiceBus event that reports releasing a package worker failed. It carries the
 * process and discharge execution ids, a known execution error, and task log entries sent over the
 * data bus. Like the released-successfully event, it has no step execution id.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    [MessageContract]
    public class PackageWorkerReleasingFailedServiceBusEvent : IEvent, IHaveProcessExecutionId, IEventWithTaskLogs
    {
        public PackageWorkerReleasingFailedServiceBusEvent(ProcessExecutionId processExecutionId,
                                                           DischargePackageWorkerExecutionId dischargePackageWorkerExecutionId,
                                                           KnownExecutionErrorDto exception,
                                                           List<LogEventDto> taskLogs)
        {
            ProcessExecutionId = processExecutionId;
            DischargePackageWorkerExecutionId = dischargePackageWorkerExecutionId;
            Exception = exception;
            // Stored as given, so a null list stays null.
            TaskLogs = taskLogs;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public DischargePackageWorkerExecutionId DischargePackageWorkerExecutionId { get; }

        /// <summary>
        /// The error is carried as a KnownExecutionErrorDto rather than a .NET exception type.
        /// </summary>
        public KnownExecutionErrorDto Exception { get; }

        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }
}
