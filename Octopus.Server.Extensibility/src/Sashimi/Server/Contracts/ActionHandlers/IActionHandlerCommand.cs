namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;

/// <summary>What a step handler gives back: the command to send to the script runner.</summary>
public interface IActionHandlerCommand
{
}
