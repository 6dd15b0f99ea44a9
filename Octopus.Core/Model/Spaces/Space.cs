using Octopus.Data.Model;

namespace Octopus.Core.Model.Spaces;

/// <summary>A space: the partition that projects, environments and the rest belong to.</summary>
public class Space : IId, INamed
{
    public Space(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; }
    public string Name { get; }
    public bool IsDefault { get; set; }
    public bool IsPrivate { get; set; }
}
