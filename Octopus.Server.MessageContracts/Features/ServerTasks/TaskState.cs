namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>A state that a server task can be put in.</summary>
public enum TaskState
{
    Success,
    Cancelled
}
