/*
 * NServiceBus command sent to one handling endpoint to delete a process execution, identified only
 * by its ProcessExecutionId and marked with IRunOnAllSpaces rather than tied to one space.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class DeleteProcessExecutionCommand : ICommand, IRunOnAllSpaces, IHaveProcessExecutionId
    {
        public DeleteProcessExecutionCommand(ProcessExecutionId processExecutionId)
        {
            ProcessExecutionId = processExecutionId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }
    }
}
