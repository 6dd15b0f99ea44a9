using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Lifecycles;

/// <summary>The order of environments a release is promoted through, phase by phase.</summary>
public class Lifecycle(SpaceId spaceId, LifecycleId id, string name, string slug) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id.Value;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string Slug { get; private set; } = slug;
    public List<Phase> Phases { get; private set; } = [];

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
