/*
 * NServiceBus event reporting that the health check named by HealthCheckId failed, with the
 * process, step and machine executions it belongs to.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class HealthCheckFailedServiceBusEvent :
        IEvent,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId
    {
        public HealthCheckFailedServiceBusEvent(
            HealthCheckId healthCheckId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            string message)
        {
            HealthCheckId = healthCheckId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            Message = message;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }

        public HealthCheckId HealthCheckId { get; }

        /// <summary>
        /// A plain string rather than the KnownExecutionErrorDto used by the email and cleaning
        /// failure events, so no error type is available to classify the failure.
        /// </summary>
        public string Message { get; }
    }
}
