namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Runtime;

/// <summary>An endpoint whose steps run on a worker of its default worker pool.</summary>
public interface IRunsOnAWorker
{
    string? DefaultWorkerPoolId { get; set; }
}
