/*
 * Side-effect counterpart of DeleteProcessExecutionCommand: the same single ProcessExecutionId and
 * IRunOnAllSpaces marker, but raised as an ISideEffect instead of sent as an NServiceBus command,
 * with the id fixed at construction.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class DeleteProcessExecutionSideEffect :
        ISideEffect,
        IRunOnAllSpaces,
        IHaveProcessExecutionId
    {
        public DeleteProcessExecutionSideEffect(ProcessExecutionId processExecutionId)
        {
            ProcessExecutionId = processExecutionId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }
    }
}
