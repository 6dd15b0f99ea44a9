/*
 * Message that is both a side effect and a command, asking that the actions a script emitted be
 * processed for one process execution. It bundles those actions with the target manifest's
 * variables, the acting user, the connectivity policy and the ids needed to route and correlate
 * the work. The ScriptOutputActionSetId it carries has the same type as the one on
 * ScriptOutputActionsProcessedEvent and ScriptOutputActionsProcessingFailedEvent, so a handler can
 * tie either outcome back to this request.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Variables;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class ProcessScriptOutputActionsSideEffect : ISideEffect, ICommand, IHaveSpaceId, IHaveServerTaskId
    {
        /// <summary>
        /// The signature lists spaceId and serverTaskId before scriptOutputActionSetId, so
        /// positional callers must follow this order rather than the order of the assignments
        /// below.
        /// </summary>
        public ProcessScriptOutputActionsSideEffect(
            CorrelationId correlationId,
            List<ScriptOutputAction> scriptOutputActions,
            VariableCollection targetManifestVariables,
            UserId userId,
            CoreDeploymentConnectivityPolicyDto connectivityPolicy,
            string manifestVariableSetId,
            string processExecutionId,
            SpaceId spaceId,
            ServerTaskId serverTaskId,
            ScriptOutputActionSetId scriptOutputActionSetId)
        {
            CorrelationId = correlationId;
            ScriptOutputActions = scriptOutputActions;
            TargetManifestVariables = targetManifestVariables;
            UserId = userId;
            ConnectivityPolicy = connectivityPolicy;
            ManifestVariableSetId = manifestVariableSetId;
            ProcessExecutionId = processExecutionId;
            ScriptOutputActionSetId = scriptOutputActionSetId;
            SpaceId = spaceId;
            ServerTaskId = serverTaskId;
        }

        public CorrelationId CorrelationId { get; private set; }

        /// <summary>
        /// The caller's list is stored by reference, so any change the caller makes after
        /// construction also shows up in this message.
        /// </summary>
        public List<ScriptOutputAction> ScriptOutputActions { get; private set; }

        public VariableCollection TargetManifestVariables { get; private set; }

        public UserId UserId { get; private set; }

        public CoreDeploymentConnectivityPolicyDto ConnectivityPolicy { get; private set; }

        /// <summary>
        /// Unlike the other ids here, this and ProcessExecutionId are plain strings with no tiny
        /// type to stop them being swapped.
        /// </summary>
        public string ManifestVariableSetId { get; private set; }

        public string ProcessExecutionId { get; private set; }

        public ScriptOutputActionSetId ScriptOutputActionSetId { get; private set; }

        public SpaceId SpaceId { get; private set; }

        public ServerTaskId ServerTaskId { get; private set; }
    }
}
