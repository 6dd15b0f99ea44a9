/*
 * Event published when processing a batch of script output actions fails, carrying a
 * KnownExecutionErrorDto instead of a result. It shares the process execution id, space, task and
 * ScriptOutputActionSetId fields with ScriptOutputActionsProcessedEvent. A listener can therefore
 * correlate success and failure for a set by the same key.
 */
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ScriptOutputActionsProcessingFailedEvent : NServiceBus.IEvent, IHaveSpaceId, IHaveServerTaskId
    {
        /// <summary>
        /// Same parameter order as the success event, with the error in the result's position.
        /// </summary>
        public ScriptOutputActionsProcessingFailedEvent(string processExecutionId,
            KnownExecutionErrorDto knownExecutionErrorDto,
            SpaceId spaceId,
            ServerTaskId serverTaskId,
            ScriptOutputActionSetId scriptOutputActionSetId)
        {
            ProcessExecutionId = processExecutionId;
            KnownExecutionErrorDto = knownExecutionErrorDto;
            SpaceId = spaceId;
            ServerTaskId = serverTaskId;
            ScriptOutputActionSetId = scriptOutputActionSetId;
        }

        public string ProcessExecutionId { get; private set; }

        public KnownExecutionErrorDto KnownExecutionErrorDto { get; private set; }

        public SpaceId SpaceId { get; private set; }

        public ServerTaskId ServerTaskId { get; private set; }

        public ScriptOutputActionSetId ScriptOutputActionSetId { get; private set; }
    }
}
