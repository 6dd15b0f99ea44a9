/*
 * Event announcing that saving a task's updated machine variables failed. It names the
 * PersistUpdatedExecutionMachineVariablesCommand it answers by that command's id, so the sender
 * can match the failure to its request. VariableSetPersistenceSucceededEvent has the same shape
 * without the error message.
 */
using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class VariableSetPersistenceFailedEvent : Octopus.Server.MessageContracts.IEvent, NServiceBus.IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public VariableSetPersistenceFailedEvent(ServerTaskId serverTaskId, SpaceId spaceId, PersistUpdatedExecutionMachineVariablesCommandId persistUpdatedExecutionMachineVariablesCommandId, string errorMessage)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            PersistUpdatedExecutionMachineVariablesCommandId = persistUpdatedExecutionMachineVariablesCommandId;
            ErrorMessage = errorMessage;
        }

        public ServerTaskId ServerTaskId { get; }

        public SpaceId SpaceId { get; }

        public PersistUpdatedExecutionMachineVariablesCommandId PersistUpdatedExecutionMachineVariablesCommandId { get; }

        /// <summary>
        /// The only field this event adds over its success counterpart, passed through as given.
        /// </summary>
        public string ErrorMessage { get; }
    }
}
