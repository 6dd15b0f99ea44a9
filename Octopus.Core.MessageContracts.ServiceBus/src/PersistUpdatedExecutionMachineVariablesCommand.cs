/*
 * Command asking that a server task's updated machine variables be saved, tagged with its space,
 * its task and its own id.
 */
using NServiceBus;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Variables;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class PersistUpdatedExecutionMachineVariablesCommand : ICommand, IHaveServerTaskId, IHaveSpaceId
    {
        public PersistUpdatedExecutionMachineVariablesCommand(PersistUpdatedExecutionMachineVariablesCommandId id, SpaceId spaceId, ServerTaskId serverTaskId, VariableCollection variables)
        {
            Id = id;
            ServerTaskId = serverTaskId;
            Variables = variables;
            SpaceId = spaceId;
        }

        /// <summary>
        /// VariableSetPersistenceSucceededEvent and VariableSetPersistenceFailedEvent both carry
        /// this id type, so the sender can match either outcome to this command.
        /// </summary>
        public PersistUpdatedExecutionMachineVariablesCommandId Id { get; }
        public ServerTaskId ServerTaskId { get; }
        public VariableCollection Variables { get; }
        public SpaceId SpaceId { get; }
    }
}
