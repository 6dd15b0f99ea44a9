/*
 * Holds the shared state of a worker pool, which a subclass's constructor sets once; afterwards
 * only ChangeSpaceId and ChangeIsDefault change it, since every setter is private. Each concrete
 * subclass reports its kind through WorkerPoolType. IsMatch finds the pool from a reference by id
 * or by name, comparing both without regard to case.
 */
using Octopus.Core.Persistence.Slugs;
using System;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.WorkerPools;

namespace Octopus.Core.Model.WorkerPools;

/// <summary>A pool of workers of a space; its WorkerPoolType names the concrete kind it is stored as.</summary>
public abstract class WorkerPool : IId, INamed, IMayHaveSpace, IHaveSlug
{
    protected WorkerPool(string id, SpaceId spaceId, string name, string slug, string? description, bool isDefault, int sortOrder)
    {
        Id = id;
        SpaceId = spaceId;
        Name = name;
        Slug = slug;
        Description = description;
        IsDefault = isDefault;
        SortOrder = sortOrder;
    }

    public string Id { get; private set; }
    public SpaceId SpaceId { get; private set; }
    public string Name { get; private set; }
    public string Slug { get; private set; }
    public string? Description { get; private set; }
    public bool IsDefault { get; private set; }
    public int SortOrder { get; private set; }
    public abstract WorkerPoolType WorkerPoolType { get; }

    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    public void ChangeIsDefault(bool isDefault) => IsDefault = isDefault;

    /// <summary>
    /// The explicit implementation widens the non-nullable SpaceId to the interface's nullable
    /// type, so the property can stay non-nullable on the class itself.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    /// <summary>Whether a step's pool reference (an id or a name) names this pool.</summary>
    public bool IsMatch(WorkerPoolIdOrName idOrName)
        => string.Equals(idOrName.Value, Id, StringComparison.OrdinalIgnoreCase) || string.Equals(idOrName.Value, Name, StringComparison.OrdinalIgnoreCase);
}
