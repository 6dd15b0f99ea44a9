namespace Octopus.Core.Model.Projects;

/// <summary>How releases of a project are created automatically: the channel they go to.</summary>
public class ReleaseCreationStrategy
{
    public string? ChannelId { get; set; }
}
