/*
 * Exposes two kernel functions that an AI model can call to read the frozen deployment process
 * behind a server task. GetDeploymentProcessSnapshot chains three mediator requests: it loads the
 * task, then the deployment named in the task's arguments, then the process snapshot that
 * deployment references. GetDeploymentStep reuses that chain and returns the first step whose name
 * contains the given text. Tasks that are not deployments, or that lack a usable deployment or
 * space ID, end in an InvalidOperationException that reaches the caller.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using Microsoft.SemanticKernel;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.DeploymentProcesses;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using System;
using System.Linq;
using DeploymentProcessId = Octopus.Server.MessageContracts.Features.Projects.DeploymentProcesses.DeploymentProcessId;

namespace Octopus.AI.Plugins;

public class DeploymentProcessAIPlugin : IAIPlugin
{
    /// <summary>
    /// Used for every lookup; the plugin keeps no other state, so each call starts from scratch.
    /// </summary>
    private readonly IMediator _mediator;

    public DeploymentProcessAIPlugin(IMediator mediator)
    {
        _mediator = mediator;
    }

    [KernelFunction("GetDeploymentProcessSnapshot")]
    [Description(@"Retrieves the complete frozen deployment process snapshot that was used for a specific deployment/server task.

This returns the EXACT deployment process (steps, actions, configurations) that was executed during the deployment,
even if the project's deployment process has been modified since then.

Returns comprehensive information including:
- All deployment steps (name, ID, slug, condition, trigger)
- All deployment actions within each step (name, type, properties, packages)
- Action properties (scripts, parameters, worker pools, containers, etc.)
- Environment, channel, and tenant scoping
- Package references and Git dependencies
- Step and action conditions

Use this when you need to:
- Understand what configuration/scripts were used in the failed deployment
- See the exact steps and actions that ran
- Access action properties like script bodies, parameters, account settings
- Analyze the deployment process structure
- Debug issues related to deployment configuration

Parameters:
- serverTaskId: The ID of the deployment/server task to retrieve the process for

Example use cases:
- 'Show me the deployment process for task ServerTasks-12345'
- 'What scripts ran in this deployment?'
- 'What is the configuration for the failing step?'")]
    public async Task<GetDeploymentProcessSnapshotResponse> GetDeploymentProcessSnapshot(
        string serverTaskId,
        CancellationToken cancellationToken)
    {
        var taskResponse = await _mediator.Request(new GetServerTaskRequest(serverTaskId.ToServerTaskId()), cancellationToken);
        var task = taskResponse.Task;

        // Compares exactly and case-sensitively with "Deploy", so runbook runs and all other task
        // kinds are rejected here.
        if (task.Name != "Deploy")
        {
            throw new InvalidOperationException($"ServerTask {serverTaskId} is not a deployment task. Task name: {task.Name}");
        }

        // The deployment is found only through the task's DeploymentId argument.
        if (!task.Arguments.TryGetValue("DeploymentId", out var deploymentIdObj))
        {
            throw new InvalidOperationException($"ServerTask {serverTaskId} does not have a DeploymentId in its arguments");
        }

        // The argument is converted through its string form; a conversion that yields null is
        // reported together with a missing SpaceId as one error.
        var deploymentId = deploymentIdObj.ToString().ToDeploymentId();
        if (deploymentId == null || task.SpaceId == null)
        {
            throw new InvalidOperationException($"ServerTask {serverTaskId} has an invalid DeploymentId or SpaceId");
        }

        // Looks up the deployment in the task's space.
        var deploymentResponse = await _mediator.Request(
            new GetDeploymentByIdRequest(deploymentId, task.SpaceId),
            cancellationToken);

        // Uses the deployment's own DeploymentProcessId and space, so the result is the process as
        // frozen for that deployment rather than the project's current process.
        var request = new GetDeploymentProcessSnapshotRequest(
            deploymentResponse.Deployment.SpaceId,
            deploymentResponse.Deployment.DeploymentProcessId.ToDeploymentProcessId());

        return await _mediator.Request(request, cancellationToken);
    }

    [KernelFunction("GetDeploymentStep")]
    [Description(@"Retrieves a specific deployment step from the frozen deployment process snapshot for a server task.

This is useful when you need detailed information about a single step without retrieving the entire process.
Returns the step with all its actions, properties, and configurations.

Parameters:
- serverTaskId: The ID of the deployment/server task
- stepName: The name of the step to retrieve (case-insensitive partial match)

Example use cases:
- 'Show me details for the Deploy to Azure step'
- 'What are the properties of step X?'
- 'Get the configuration for the failing step'")]
    public async Task<DeploymentStepResource> GetDeploymentStep(
        string serverTaskId,
        string stepName,
        CancellationToken cancellationToken)
    {
        // Runs the full three-request chain again on every call; nothing is cached between the two
        // functions.
        var snapshot = await GetDeploymentProcessSnapshot(serverTaskId, cancellationToken);

        // Searches in process order and returns the first match. For example, "deploy" matches
        // both "Deploy to Azure" and "Deploy Web", and the earlier step is returned. An empty
        // stepName matches the first step, and no match returns null.
        var step = snapshot.DeploymentProcess.Steps
            .FirstOrDefault(s => s.Name.Contains(stepName, StringComparison.OrdinalIgnoreCase));

        return step;
    }
}
