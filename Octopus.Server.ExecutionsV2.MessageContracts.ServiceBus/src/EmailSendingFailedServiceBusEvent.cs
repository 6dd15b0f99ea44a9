/*
 * NServiceBus event reporting that the email named by EmailId could not be sent, with the process,
 * step and machine executions it belongs to and a KnownExecutionErrorDto for the cause.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Common.MessageContracts.ServiceBus;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class EmailSendingFailedServiceBusEvent :
        IEvent,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId
    {
        public EmailSendingFailedServiceBusEvent(
            EmailId emailId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            KnownExecutionErrorDto error)
        {
            ProcessExecutionId = processExecutionId;
            EmailId = emailId;
            // Kept as given with no null check; assignment order differs from parameter order,
            // which has no effect because each assignment is independent.
            Error = error;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public EmailId EmailId { get; }

        public KnownExecutionErrorDto Error { get; }

        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
    }
}
