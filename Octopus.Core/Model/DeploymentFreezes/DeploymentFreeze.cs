using Octopus.Data.Model;

namespace Octopus.Core.Model.DeploymentFreezes;

/// <summary>A named deployment freeze: a time when deployments are held unless the freeze is overridden.</summary>
public class DeploymentFreeze(string id, string name) : IId, INamed
{
    public string Id { get; private set; } = id;
    public string Name { get; } = name;
}
