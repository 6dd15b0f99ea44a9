/*
 * NServiceBus event raised when a Jira Service Desk change-request action completes. It carries
 * the process, space, step and machine execution identifiers, the Jira execution ID and the
 * publish result, each copied from the primary constructor into a get-only property.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Jira;

[MessageContract]
public class JiraServiceDeskChangeRequestActionCompletedServiceBusEvent(ProcessExecutionId processExecutionId, SpaceId spaceId, StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId, JiraExecutionId jiraExecutionId, JiraDeploymentPublishResultDto jiraDeploymentPublishResult)
    : IEvent, IHaveProcessExecutionId, IHaveSpaceId, IHaveStepExecutionId, ICanHaveMachineExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public SpaceId SpaceId { get; } = spaceId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;
    /// <summary>
    /// This has the same JiraExecutionId type as the one on
    /// PublishDeploymentToJiraServiceDeskCommand.
    /// </summary>
    public JiraExecutionId JiraExecutionId { get; } = jiraExecutionId;
    public JiraDeploymentPublishResultDto JiraDeploymentPublishResult { get; } = jiraDeploymentPublishResult;
}
