/*
 * Event announcing that the variables from a PersistUpdatedExecutionMachineVariablesCommand were
 * saved. It names that command by its id, together with the task and space. Every property is
 * get-only and set once in the constructor.
 */
using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class VariableSetPersistenceSucceededEvent : Octopus.Server.MessageContracts.IEvent, NServiceBus.IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public VariableSetPersistenceSucceededEvent(ServerTaskId serverTaskId, SpaceId spaceId, PersistUpdatedExecutionMachineVariablesCommandId persistUpdatedExecutionMachineVariablesCommandId)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            // This id is what pairs the event with the command that requested the save.
            PersistUpdatedExecutionMachineVariablesCommandId = persistUpdatedExecutionMachineVariablesCommandId;
        }

        public ServerTaskId ServerTaskId { get; }

        public SpaceId SpaceId { get; }

        public PersistUpdatedExecutionMachineVariablesCommandId PersistUpdatedExecutionMachineVariablesCommandId { get; }
    }
}
