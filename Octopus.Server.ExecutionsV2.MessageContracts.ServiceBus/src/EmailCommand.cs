/*
 * NServiceBus command asking for one email to be sent for a step of a process execution. It
 * carries the subject, body and HTML flag, optional strings for addresses and team ids in each of
 * the To, Cc and Bcc groups, an optional priority and a task-log correlation id. Its EmailId type
 * reappears in EmailSendingSucceededServiceBusEvent and EmailSendingFailedServiceBusEvent, which
 * lets a result be matched to its command.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class EmailCommand :
        ICommand,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId
    {
        public EmailCommand(
            EmailId emailId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            CorrelationId taskLogCorrelationId,
            string subject,
            string body,
            bool isBodyHtml,
            string? toAddresses,
            string? toTeamIds,
            string? ccAddresses,
            string? ccTeamIds,
            string? bccAddresses,
            string? bccTeamIds,
            string? priority)
        {
            EmailId = emailId;
            ProcessExecutionId = processExecutionId;
            TaskLogCorrelationId = taskLogCorrelationId;
            Subject = subject;
            Body = body;
            IsBodyHtml = isBodyHtml;
            // Each recipient value is one nullable string that the constructor neither splits nor
            // validates, so any list format is agreed between sender and handler.
            ToAddresses = toAddresses;
            ToTeamIds = toTeamIds;
            CcAddresses = ccAddresses;
            CcTeamIds = ccTeamIds;
            BccAddresses = bccAddresses;
            BccTeamIds = bccTeamIds;
            Priority = priority;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
        }

        public EmailId EmailId { get; }

        public ProcessExecutionId ProcessExecutionId { get; }

        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }

        public CorrelationId TaskLogCorrelationId { get; }

        public string Subject { get; }

        public string Body { get; }

        public bool IsBodyHtml { get; }

        public string? ToAddresses { get; }

        public string? ToTeamIds { get; }

        public string? CcAddresses { get; }

        public string? CcTeamIds { get; }

        public string? BccAddresses { get; }

        public string? BccTeamIds { get; }

        public string? Priority { get; }
    }
}
