using System.Linq;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.Variables;

namespace Octopus.Core.Model.Projects;

/// <summary>An action of a step: its type, its properties (scripts, parameters, …) and the worker pool it runs on.</summary>
public class DeploymentAction
{
    public string Id { get; init; } = string.Empty;
    public required string Name { get; init; }
    public required string ActionType { get; init; }
    public PropertiesDictionary Properties { get; init; } = new();
    public WorkerPoolIdOrName? WorkerPoolIdOrName { get; init; }

    public DeploymentActionResource ToResource() => new()
    {
        Id = Id,
        Name = Name,
        ActionType = ActionType,
        Properties = Properties.ToDictionary(p => p.Key, p => p.Value.Value ?? string.Empty)
    };
}
