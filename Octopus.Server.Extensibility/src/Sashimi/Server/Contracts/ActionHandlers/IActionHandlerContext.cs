using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;

/// <summary>The step being run: its variables, its target, and the runner's command builder.</summary>
public interface IActionHandlerContext
{
    IActionAndTargetScopedVariables Variables { get; }
    DeploymentTargetType? DeploymentTargetType { get; }
    string? DeploymentTargetName { get; }

    ICalamariCommandBuilder CalamariCommand(string calamariFlavour, string toolCommand);
}
