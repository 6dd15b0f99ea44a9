/*
 * Identity, space, name, slug and an optional release retention policy, shared by both lifecycle
 * kinds.
 */
using Octopus.Core.Persistence.Slugs;
using Octopus.Core.Model.Lifecycles.Retention;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Lifecycles;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Lifecycles;

/// <summary>The base of the stored lifecycle kinds (a progression of phases, or an ephemeral environment's).</summary>
public abstract class LifecycleBase(SpaceId spaceId, LifecycleId id, string name, string slug) : IId, INamed, IMayHaveSpace, ILifecycle, IHaveSlug
{
    /// <summary>
    /// Keeps only the raw string of the LifecycleId given, not the typed id.
    /// </summary>
    public string Id { get; private set; } = id.Value;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string Slug { get; private set; } = slug;

    public ReleaseRetentionPolicy? ReleaseRetentionPolicy { get; set; }

    /// <summary>
    /// Exposes the non-null SpaceId as nullable for IMayHaveSpace.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    /// <summary>
    /// The only way to move a lifecycle to another space; the other identity fields have private
    /// setters and no change methods.
    /// </summary>
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
}
