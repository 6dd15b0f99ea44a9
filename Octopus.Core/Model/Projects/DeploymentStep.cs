using System.Collections.Generic;
using System.Linq;
using Octopus.Server.MessageContracts;
using Octopus.Variables;

namespace Octopus.Core.Model.Projects;

/// <summary>A step of a process: its properties (such as the target roles) and its actions.</summary>
public class DeploymentStep
{
    public string Id { get; init; } = string.Empty;
    public required string Name { get; init; }
    public string Condition { get; init; } = "Success";
    public PropertiesDictionary Properties { get; init; } = new();
    public List<DeploymentAction> Actions { get; init; } = [];

    public DeploymentStepResource ToResource() => new()
    {
        Id = Id,
        Name = Name,
        Condition = Condition,
        Actions = Actions.Select(a => a.ToResource()).ToList()
    };
}
