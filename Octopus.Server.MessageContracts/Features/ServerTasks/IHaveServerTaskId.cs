namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>A message that names the server task it belongs to.</summary>
public interface IHaveServerTaskId
{
    ServerTaskId ServerTaskId { get; }
}
