/*
 * NServiceBus command asking for a deployment to be published to Jira Service Desk. It carries the
 * same process, space, step and machine execution identifiers and JiraExecutionId as the
 * completion event, plus the deployment ID and a service ID. All values come straight from the
 * primary constructor without checks.
 */
using NServiceBus;
using Octopus.Data.Model;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Jira;

public class PublishDeploymentToJiraServiceDeskCommand(ProcessExecutionId processExecutionId, SpaceId spaceId, StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId, JiraExecutionId jiraExecutionId, DeploymentId deploymentId, SensitiveString serviceId)
    : ICommand, IHaveProcessExecutionId, IHaveSpaceId, IHaveStepExecutionId, ICanHaveMachineExecutionId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public SpaceId SpaceId { get; } = spaceId;
    public StepExecutionId StepExecutionId { get; } = stepExecutionId;
    public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;
    public JiraExecutionId JiraExecutionId { get; } = jiraExecutionId;
    public DeploymentId DeploymentId { get; } = deploymentId;
    /// <summary>
    /// The service ID is held as a SensitiveString, like the text fields of the Jira publish
    /// result.
    /// </summary>
    public SensitiveString ServiceId { get; } = serviceId;
}
