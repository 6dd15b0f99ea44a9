/*
 * Event signalling that a Tentacle script was abandoned. It carries the script and process
 * execution IDs, the machine, the worker arguments and the command context. Of the ID interfaces
 * the script status events implement, it takes only IHaveProcessExecutionId.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class TentacleScriptAbandonedEvent(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        MachineId machineId,
        WorkerDto workerArguments,
        CommandContextDto commandContext)
        : IEvent, IHaveProcessExecutionId
    {
        public ScriptExecutionId ScriptExecutionId { get; } = scriptExecutionId;
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        public MachineId MachineId { get; } = machineId;
        public WorkerDto WorkerArguments { get; } = workerArguments;
        public CommandContextDto CommandContext { get; } = commandContext;
    }
}
