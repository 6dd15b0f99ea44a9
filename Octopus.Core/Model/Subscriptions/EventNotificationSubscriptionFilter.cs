using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Subscriptions;

/// <summary>The events a subscription is about: by user, project, project group, environment, tenant and tag.</summary>
public class EventNotificationSubscriptionFilter
{
    public ReferenceCollection Users { get; private set; } = new();
    public ReferenceCollection Projects { get; private set; } = new();
    public ReferenceCollection ProjectGroups { get; private set; } = new();
    public ReferenceCollection Environments { get; private set; } = new();
    public ReferenceCollection<TenantId> Tenants { get; private set; } = new();
    public ReferenceCollection Tags { get; private set; } = new();
}
