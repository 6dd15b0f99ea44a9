using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.WorkerPools;

/// <summary>A worker pool whose workers are registered one by one.</summary>
public class StaticWorkerPool(string id, SpaceId spaceId, string name, string slug, string? description, bool isDefault, int sortOrder)
    : WorkerPool(id, spaceId, name, slug, description, isDefault, sortOrder)
{
    public override WorkerPoolType WorkerPoolType => WorkerPoolType.Static;
}
