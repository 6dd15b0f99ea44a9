namespace Octopus.Core.Model.WorkerPools;

/// <summary>The base of the stored WorkerPool kinds, told apart by their WorkerPoolType.</summary>
public abstract class WorkerPool
{
}
