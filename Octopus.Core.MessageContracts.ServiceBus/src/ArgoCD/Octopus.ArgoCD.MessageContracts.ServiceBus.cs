/*
 * Service bus message contracts for requesting an Argo CD sync and for creating an application
 * sync interruption, together with the events that report back on each request. The sync command
 * shares an ExternalArgoCDSyncId with its failed and succeeded events. The interruption command
 * shares an ExternalVerifyArgoCDApplicationHealthyId with its success event. Every message sets
 * its values once in the constructor and exposes them through get-only properties. Each message
 * also carries the server task and space ids required by IHaveServerTaskId and IHaveSpaceId.
 */
using System;
using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.TinyTypes;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using IEvent = Octopus.Server.MessageContracts.IEvent;
using ICommand = NServiceBus.ICommand;

namespace Octopus.Core.MessageContracts.ServiceBus.ArgoCD
{
    /// <summary>
    /// Command that carries the gateways and application names for an Argo CD sync, along with the
    /// task log correlation id that ties output to the running server task.
    /// </summary>
    public class TriggerArgoCDSyncCommand : ICommand, IHaveServerTaskId, IHaveSpaceId
    {
        public TriggerArgoCDSyncCommand(
            ExternalArgoCDSyncId externalArgoCDSyncId,
            ServerTaskId serverTaskId,
            SpaceId spaceId,
            CorrelationId taskLogCorrelationId,
            ArgoCDGatewayId[] gatewayIds,
            string[] applicationNames)
        {
            ExternalArgoCDSyncId = externalArgoCDSyncId;
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            TaskLogCorrelationId = taskLogCorrelationId;
            GatewayIds = gatewayIds;
            ApplicationNames = applicationNames;
        }

        /// <summary>
        /// The same id appears on TriggerArgoCDSyncFailedServiceBusEvent and
        /// TriggerArgoCDSyncSucceededServiceBusEvent, so a reply can be matched to the command that
        /// caused it.
        /// </summary>
        public ExternalArgoCDSyncId ExternalArgoCDSyncId { get; }
        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public CorrelationId TaskLogCorrelationId { get; }
        /// <summary>
        /// Both arrays are stored as passed, with no copy or null check, so a caller that changes
        /// an array after construction also changes this command.
        /// </summary>
        public ArgoCDGatewayId[] GatewayIds { get; }
        public string[] ApplicationNames{get;}
    }
    /// <summary>
    /// Failure reply for a sync request, carrying the error text alongside the sync, task and space
    /// ids.
    /// </summary>
    [MessageContract]
    public class TriggerArgoCDSyncFailedServiceBusEvent : IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public TriggerArgoCDSyncFailedServiceBusEvent(
            ExternalArgoCDSyncId externalArgoCDSyncId,
            ServerTaskId serverTaskId,
            SpaceId spaceId,
            string errorMessage)
        {
            ExternalArgoCDSyncId = externalArgoCDSyncId;
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            ErrorMessage = errorMessage;
        }

        public ExternalArgoCDSyncId ExternalArgoCDSyncId { get; }
        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public string ErrorMessage { get; }
    }

    /// <summary>
    /// Success reply for a sync request; it holds only the ids and no result detail.
    /// </summary>
    [MessageContract]
    public class TriggerArgoCDSyncSucceededServiceBusEvent : IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public TriggerArgoCDSyncSucceededServiceBusEvent(
            ExternalArgoCDSyncId externalArgoCDSyncId,
            ServerTaskId serverTaskId,
            SpaceId spaceId)
        {
            ExternalArgoCDSyncId = externalArgoCDSyncId;
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
        }

        public ExternalArgoCDSyncId ExternalArgoCDSyncId { get; }
        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
    }

    /// <summary>
    /// Wrapping the Guid in its own type keeps this id from being swapped with another Guid-based
    /// id at compile time.
    /// </summary>
    public class ExternalArgoCDSyncId : GuidTinyType
    {
        public ExternalArgoCDSyncId(Guid value) : base(value)
        {
        }
    }

    /// <summary>
    /// Command to create an interruption for an Argo CD application sync within the given project,
    /// environment and tenant.
    /// </summary>
    public class CreateArgoCDApplicationSyncInterruptionCommand : ICommand, IHaveServerTaskId, IHaveSpaceId
    {
        public CreateArgoCDApplicationSyncInterruptionCommand(
            ServerTaskId serverTaskId,
            SpaceId spaceId,
            CorrelationId taskLogCorrelationId,
            string actionId,
            string actionName,
            ProjectId projectId,
            DeploymentEnvironmentId deploymentEnvironmentId,
            TenantId tenantId,
            string executionId,
            ArgoCDApplicationSyncInterruptionVariablesDto interruptionVariablesDto,
            ExternalVerifyArgoCDApplicationHealthyId externalId)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            TaskLogCorrelationId = taskLogCorrelationId;
            ActionId = actionId;
            ActionName = actionName;
            ProjectId = projectId;
            DeploymentEnvironmentId = deploymentEnvironmentId;
            TenantId = tenantId;
            ExecutionId = executionId;
            InterruptionVariablesDto = interruptionVariablesDto;
            // ArgoCDApplicationSyncInterruptionCreationSucceededEvent echoes this id back, so the
            // creation result can be linked to this request.
            ExternalId = externalId;
        }

        /// <summary>
        /// The ID of server task this command will be running under.
        /// </summary>
        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public CorrelationId TaskLogCorrelationId { get; }
        public string ActionId { get; }
        public string ActionName { get; }
        public ProjectId ProjectId { get; }
        public DeploymentEnvironmentId DeploymentEnvironmentId { get; }
        /// <summary>
        /// No null check is made here on the tenant or on any other argument.
        /// </summary>
        public TenantId TenantId { get; }
        public string ExecutionId { get; }
        public ArgoCDApplicationSyncInterruptionVariablesDto InterruptionVariablesDto { get; }
        public ExternalVerifyArgoCDApplicationHealthyId ExternalId { get; }
    }

    /// <summary>
    /// Reply to CreateArgoCDApplicationSyncInterruptionCommand that returns the new InterruptionId
    /// along with the echoed ExternalId.
    /// </summary>
    [MessageContract]
    public class ArgoCDApplicationSyncInterruptionCreationSucceededEvent: IEvent, IHaveServerTaskId, IHaveSpaceId
    {
        public ArgoCDApplicationSyncInterruptionCreationSucceededEvent(
            ServerTaskId serverTaskId,
            SpaceId spaceId,
            ExternalVerifyArgoCDApplicationHealthyId externalId,
            InterruptionId interruptionId)
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            ExternalId = externalId;
            InterruptionId = interruptionId;
        }

        /// <summary>
        /// The ID of the server task that succeeded in its creating the interruption.
        /// </summary>
        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public ExternalVerifyArgoCDApplicationHealthyId ExternalId { get; }
        public InterruptionId InterruptionId { get; }
    }

    /// <summary>
    /// Unknown is declared first, so it takes the value 0 and is what an uninitialized field of
    /// this enum holds.
    /// </summary>
    public enum VerifyArgoCDApplicationHealthyOutcome
    {
        Unknown,
        Synced,
        Superseded,
        Timeout
    }
}
