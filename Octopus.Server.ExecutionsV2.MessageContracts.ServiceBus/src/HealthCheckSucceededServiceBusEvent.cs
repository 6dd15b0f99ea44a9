/*
 * NServiceBus event reporting that the health check named by HealthCheckId passed; it has the same
 * fields as HealthCheckFailedServiceBusEvent minus the message, so the outcome is carried by the
 * message type.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class HealthCheckSucceededServiceBusEvent :
        IEvent,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId
    {
        public HealthCheckSucceededServiceBusEvent(
            HealthCheckId healthCheckId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId)
        {
            HealthCheckId = healthCheckId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }

        /// <summary>
        /// Lets a receiver pair this result with the HealthCheckCommand that carried an id of the
        /// same type.
        /// </summary>
        public HealthCheckId HealthCheckId { get; }
    }
}
