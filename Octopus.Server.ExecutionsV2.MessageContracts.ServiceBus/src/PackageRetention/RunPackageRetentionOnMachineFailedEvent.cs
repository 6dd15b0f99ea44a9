/*
 * Reports that package retention on a machine failed. It identifies the process execution, the
 * step execution and the retention command run, and carries the error as a KnownExecutionErrorDto.
 * As an NServiceBus IEvent, it is meant to be published rather than sent to a single endpoint.
 */
using System;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageRetention
{
    [MessageContract]
    public class RunPackageRetentionOnMachineFailedEvent : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        public RunPackageRetentionOnMachineFailedEvent(
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            PackageRetentionOnMachineCommandExecutionId packageRetentionOnMachineCommandExecutionId,
            KnownExecutionErrorDto exception
        )
        {
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            PackageRetentionOnMachineCommandExecutionId = packageRetentionOnMachineCommandExecutionId;
            Exception = exception;
        }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        /// <summary>
        /// This is the same id type that RunPackageRetentionOnMachineSideEffect carries, so a
        /// failure can be matched to its request.
        /// </summary>
        public PackageRetentionOnMachineCommandExecutionId PackageRetentionOnMachineCommandExecutionId { get; }
        /// <summary>
        /// Despite its name, this property holds a KnownExecutionErrorDto, not a System.Exception.
        /// </summary>
        public KnownExecutionErrorDto Exception { get; }
    }
}
