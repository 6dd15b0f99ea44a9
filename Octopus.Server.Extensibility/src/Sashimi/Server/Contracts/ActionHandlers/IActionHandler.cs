using System.Collections.Generic;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;

/// <summary>
/// A step type: it turns the step's variables into the command that the script runner is sent.
/// </summary>
public interface IActionHandler
{
    string Id { get; }
    string Name { get; }
    string? Description { get; }
    string? Keywords { get; }
    bool ShowInStepTemplatePickerUI { get; }
    bool WhenInAChildStepRunInTheContextOfTheTargetMachine { get; }
    bool CanRunOnDeploymentTarget { get; }
    bool DeploymentTargetsDeterminesExecutionLocation => false;
    ActionHandlerCategory[] Categories { get; }
    IEnumerable<string>? Features { get; }

    IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog);
}
