/*
 * Reports that package retention on a machine succeeded. It is an NServiceBus IEvent that carries
 * the process, step and retention command execution ids and nothing else.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts;


namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageRetention
{
    [MessageContract]
    public class RunPackageRetentionOnMachineSucceededEvent : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        public RunPackageRetentionOnMachineSucceededEvent(
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            PackageRetentionOnMachineCommandExecutionId packageRetentionOnMachineCommandExecutionId
        )
        {
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            PackageRetentionOnMachineCommandExecutionId = packageRetentionOnMachineCommandExecutionId;
        }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        /// <summary>
        /// Unlike the failed event, no error is attached here; the retention command id is what
        /// tells one run's outcome from another's.
        /// </summary>
        public PackageRetentionOnMachineCommandExecutionId PackageRetentionOnMachineCommandExecutionId { get; }
    }
}
