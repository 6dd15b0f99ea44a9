using Octopus.Server.MessageContracts;

namespace Octopus.Core.Model.Subscriptions;

/// <summary>Who a subscription notifies (teams by mail or webhook), and of which events.</summary>
public class EventNotificationSubscription
{
    public ReferenceCollection EmailTeams { get; private set; } = new();
    public ReferenceCollection WebhookTeams { get; private set; } = new();
    public EventNotificationSubscriptionFilter Filter { get; private set; } = new();
}
