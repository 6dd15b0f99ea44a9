/*
 * NServiceBus event reporting that the email named by EmailId was sent; it matches
 * EmailSendingFailedServiceBusEvent field for field except the error, so a receiver tells the
 * outcomes apart by message type alone.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class EmailSendingSucceededServiceBusEvent :
        IEvent,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId
    {
        public EmailSendingSucceededServiceBusEvent(
            EmailId emailId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId)
        {
            ProcessExecutionId = processExecutionId;
            EmailId = emailId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        /// <summary>
        /// Of the same type as EmailCommand.EmailId, which lets a receiver pair this result with
        /// its request.
        /// </summary>
        public EmailId EmailId { get; }

        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
    }
}
