/*
 * NServiceBus event announcing that a process execution was cancelled; it carries only that
 * execution's id, which is read-only.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ProcessExecutionCancelledServiceBusEvent(ProcessExecutionId processExecutionId) : IEvent, IHaveProcessExecutionId
    {
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    }
}
