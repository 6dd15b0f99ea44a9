/*
 * Asks, as an NServiceBus command, for a guidance interruption to be created on a server task
 * within a space. Values are set through the constructor. The ExternalInterruptionId it carries is
 * the same kind of key found on the guidance creation succeeded and failed events, so a handler
 * can match a reply to this request.
 */
using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class CreateGuidanceInterruptionCommand : ICommand, IHaveServerTaskId, IHaveSpaceId
    {
        public CreateGuidanceInterruptionCommand(
            ServerTaskId serverTaskId,
            SpaceId spaceId,
            ExternalInterruptionId externalInterruptionId,
            CorrelationId taskLogCorrelationId,
            string actionName,
            ReadOnlyReferenceCollection<string> relatedDocumentIds,
            bool wasLastAttempt,
            bool addExcludeOption,
            bool isRequired
        )
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            ExternalInterruptionId = externalInterruptionId;
            TaskLogCorrelationId = taskLogCorrelationId;
            RelatedDocumentIds = relatedDocumentIds;
            WasLastAttempt = wasLastAttempt;
            ActionName = actionName;
            AddExcludeOption = addExcludeOption;
            IsRequired = isRequired;
        }

        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public ExternalInterruptionId ExternalInterruptionId { get; }
        public CorrelationId TaskLogCorrelationId { get; }
        /// <summary>
        /// Stored as the given reference; the constructor neither checks nor copies it.
        /// </summary>
        public ReadOnlyReferenceCollection<string> RelatedDocumentIds { get; }
        public bool WasLastAttempt { get; }
        public string ActionName { get; }
        /// <summary>
        /// Unlike the other properties, these two have public setters, so they can still change
        /// after construction.
        /// </summary>
        public bool AddExcludeOption { get; set; }
        public bool IsRequired { get; set; }
    }
}
