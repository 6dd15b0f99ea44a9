/*
 * Event published when a batch of script output actions has been processed, carrying the resulting
 * changes for one process execution. Its ScriptOutputActionSetId has the same type as the one on
 * ProcessScriptOutputActionsSideEffect, which lets listeners pair the event with its request.
 * ScriptOutputActionsProcessingFailedEvent has the same shape, with an error where this event
 * holds the result.
 */
using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ScriptOutputActionsProcessedEvent : NServiceBus.IEvent, IHaveSpaceId, IHaveServerTaskId
    {
        public ScriptOutputActionsProcessedEvent(
            string processExecutionId,
            ScriptOutputActionProcessResult scriptOutputActionProcessResult,
            SpaceId spaceId,
            ServerTaskId serverTaskId,
            ScriptOutputActionSetId scriptOutputActionSetId)
        {
            ProcessExecutionId = processExecutionId;
            ScriptOutputActionProcessResult = scriptOutputActionProcessResult;
            SpaceId = spaceId;
            ServerTaskId = serverTaskId;
            ScriptOutputActionSetId = scriptOutputActionSetId;
        }

        public string ProcessExecutionId { get; private set; }

        /// <summary>
        /// Held by reference, so the result's lists can still be changed through this property.
        /// </summary>
        public ScriptOutputActionProcessResult ScriptOutputActionProcessResult { get; private set; }

        public SpaceId SpaceId { get; private set; }

        public ServerTaskId ServerTaskId { get; private set; }

        public ScriptOutputActionSetId ScriptOutputActionSetId { get; private set; }
    }
}
