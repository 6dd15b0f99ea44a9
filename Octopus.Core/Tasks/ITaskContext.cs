namespace Octopus.Core.Tasks;

/// <summary>The server task that the current work runs for.</summary>
public interface ITaskContext
{
    string TaskId { get; }
}
