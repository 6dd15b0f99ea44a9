using System.Collections.Generic;

namespace Octopus.Server.MessageContracts;

/// <summary>A step of a process, with the actions it runs.</summary>
public class DeploymentStepResource : ProcessElementResource
{
    public string Condition { get; init; } = "Success";
    public List<DeploymentActionResource> Actions { get; init; } = [];
}
