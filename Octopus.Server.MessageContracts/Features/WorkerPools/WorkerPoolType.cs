namespace Octopus.Server.MessageContracts.Features.WorkerPools;

/// <summary>A pool of registered workers, or one whose workers are made on demand (in the cloud).</summary>
public enum WorkerPoolType
{
    Static,
    Dynamic
}
