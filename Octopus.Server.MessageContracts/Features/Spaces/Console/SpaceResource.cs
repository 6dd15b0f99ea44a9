namespace Octopus.Server.MessageContracts.Features.Spaces.Console;

/// <summary>A space as the console shows it.</summary>
public class SpaceResource
{
    public string? InternalName { get; set; }
}
