/*
 * Defines the NServiceBus event that reports a package worker was released. It is identified by
 * its process execution id and discharge execution id, and it carries task log entries sent over
 * the data bus.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    [MessageContract]
    public class PackageWorkerReleasedSuccessfullyServiceBusEvent : IEvent, IHaveProcessExecutionId, IEventWithTaskLogs
    {
        public PackageWorkerReleasedSuccessfullyServiceBusEvent(ProcessExecutionId processExecutionId,
                                                                DischargePackageWorkerExecutionId dischargePackageWorkerExecutionId,
                                                                List<LogEventDto> taskLogs)
        {
            ProcessExecutionId = processExecutionId;
            DischargePackageWorkerExecutionId = dischargePackageWorkerExecutionId;
            // Stored as given. Unlike the lease success events, a null list is not replaced with
            // an empty one.
            TaskLogs = taskLogs;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public DischargePackageWorkerExecutionId DischargePackageWorkerExecutionId { get; }

        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }
}
