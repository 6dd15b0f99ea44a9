using Octopus.Data.Model;

namespace Octopus.Core.Model.ServerTasks;

/// <summary>A pause of a server task that waits for someone (a manual intervention, guided failure).</summary>
public class Interruption(string id) : IId
{
    public string Id { get; private set; } = id;
}
