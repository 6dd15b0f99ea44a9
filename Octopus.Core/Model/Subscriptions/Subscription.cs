using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Subscriptions;

/// <summary>A subscription to audit events (sent by mail or to a webhook).</summary>
public class Subscription(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public EventNotificationSubscription EventNotificationSubscription { get; private set; } = new();

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
