using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using ScriptRunnerStandIn;

namespace Octopus.Core.Features.Deployments;

/// <summary>
/// The step that a step handler is asked for a command: its variables and its target. The
/// command goes to the script runner's command builder.
/// </summary>
public class ActionHandlerContext : IActionHandlerContext
{
    public ActionHandlerContext(IActionAndTargetScopedVariables variables, DeploymentTargetType? deploymentTargetType, string? deploymentTargetName)
    {
        Variables = variables;
        DeploymentTargetType = deploymentTargetType;
        DeploymentTargetName = deploymentTargetName;
    }

    public IActionAndTargetScopedVariables Variables { get; }
    public DeploymentTargetType? DeploymentTargetType { get; }
    public string? DeploymentTargetName { get; }

    public ICalamariCommandBuilder CalamariCommand(string calamariFlavour, string toolCommand) => new CalamariCommandBuilder(calamariFlavour, toolCommand);
}
