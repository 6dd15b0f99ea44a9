namespace Octopus.Server.MessageContracts.Features.Spaces;

/// <summary>Marks a message that is handled across all spaces, not in one space's scope.</summary>
public interface IRunOnAllSpaces;
