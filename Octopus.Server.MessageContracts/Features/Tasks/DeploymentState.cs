namespace Octopus.Server.MessageContracts.Features.Tasks;

/// <summary>The state a deployment task kept while it ran, as older servers stored it with the task.</summary>
public class DeploymentState
{
}
