using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Lifecycles;

/// <summary>The order of environments a release is promoted through, phase by phase.</summary>
public class Lifecycle(SpaceId spaceId, LifecycleId id, string name, string slug) : LifecycleBase(spaceId, id, name, slug)
{
    public List<Phase> Phases { get; private set; } = [];
}
