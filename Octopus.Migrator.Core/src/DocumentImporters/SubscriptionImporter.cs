/*
 * Imports subscription documents by first building the subscription with the base convention-based
 * conversion, then rewriting every team and filter id list from source ids to target ids through
 * the context's identity map. When a subscription already exists in the target, any id in its
 * lists for which the identity map's ExistsInSource returns false is appended to the matching
 * destination list. Teams are handled before filters, but the two steps touch disjoint lists, so
 * their order does not matter.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Core.Model.Subscriptions;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.DocumentImporters;

public class SubscriptionImporter : ConventionBasedImporter<Subscription>
{
    public SubscriptionImporter(IDocumentValidator<Subscription> validator, ISystemLog systemLog) : base(systemLog, validator)
    {
    }

    /// <summary>
    /// Teams and filters are remapped to target ids, then items that exist only in the target are
    /// appended back from the existing subscription.
    /// </summary>
    protected override Subscription Convert(ImportedDocument source, ImportContext context, string destinationId,
        Subscription existing)
    {
        // The source space id is captured up front because every Remap call needs it to know which
        // space's ids it is translating.
        var sourceSpaceId = source.SourceSpaceId;
        // The destination returned here still carries source ids in its team and filter lists; the
        // two calls below rewrite them in place.
        var destination = base.Convert(source, context, destinationId, existing);

        RemapTeamMappings(context, sourceSpaceId, destination, existing);
        RemapFilterMappings(context, sourceSpaceId, destination, existing);
        
        return destination;
    }
    
    /// <summary>
    /// Remaps both team lists, then merges in team ids kept from the existing subscription.
    /// </summary>
    static void RemapTeamMappings(
        ImportContext context, 
        SpaceId sourceSpaceId, 
        Subscription destination, 
        Subscription existing)
    {
        // Remapping must happen before the append below, so that ids taken from the existing
        // target subscription are never fed through Remap as if they were source ids.
        context.IdentityMap.Remap(sourceSpaceId, destination.EventNotificationSubscription.EmailTeams);
        context.IdentityMap.Remap(sourceSpaceId, destination.EventNotificationSubscription.WebhookTeams);

        // When no subscription exists in the target there is nothing to keep, so the destination
        // holds only the remapped source teams.
        if (existing is not null)
        {
            // Keep other Teams that may have been added in the destination.
            var unremappedEmailTeams =
                existing.EventNotificationSubscription.EmailTeams.Where(teamId => !context.IdentityMap.ExistsInSource(teamId));
            // For example, if the remapped destination holds [T1] and the existing list holds
            // [T9], where ExistsInSource("T9") is false, the result is [T1, T9].
            destination.EventNotificationSubscription.EmailTeams.AddRange(unremappedEmailTeams);

            var unremappedWebhookTeams =
                existing.EventNotificationSubscription.WebhookTeams.Where(teamId => !context.IdentityMap.ExistsInSource(teamId));
            destination.EventNotificationSubscription.WebhookTeams.AddRange(unremappedWebhookTeams);
        }
    }

    /// <summary>
    /// Applies the same remap-then-merge pattern to each of the six filter lists.
    /// </summary>
    static void RemapFilterMappings(
        ImportContext context, 
        SpaceId sourceSpaceId, 
        Subscription destination, 
        Subscription existing)
    {
        context.IdentityMap.Remap(sourceSpaceId, destination.EventNotificationSubscription.Filter.Users);
        context.IdentityMap.Remap(sourceSpaceId, destination.EventNotificationSubscription.Filter.Projects);
        context.IdentityMap.Remap(sourceSpaceId, destination.EventNotificationSubscription.Filter.ProjectGroups);
        context.IdentityMap.Remap(sourceSpaceId, destination.EventNotificationSubscription.Filter.Environments);
        context.IdentityMap.Remap(sourceSpaceId, destination.EventNotificationSubscription.Filter.Tenants);
        // Tags are remapped and merged back from the existing subscription, like the other filters.
        context.IdentityMap.Remap(sourceSpaceId, destination.EventNotificationSubscription.Filter.Tags);
        
        // Filter lists use AddRange without de-duplication, so a target-only id already present
        // could appear twice.
        if (existing != null)
        {
            // Keep other things that may have been added in the destination.
            var unremappedUsers =
                existing.EventNotificationSubscription.Filter.Users.Where(userId => !context.IdentityMap.ExistsInSource(userId));
            destination.EventNotificationSubscription.Filter.Users.AddRange(unremappedUsers);

            var unremappedProjects =
                existing.EventNotificationSubscription.Filter.Projects.Where(projectId => !context.IdentityMap.ExistsInSource(projectId));
            destination.EventNotificationSubscription.Filter.Projects.AddRange(unremappedProjects);

            var unremappedProjectGroups =
                existing.EventNotificationSubscription.Filter.ProjectGroups.Where(projectGroupId => !context.IdentityMap.ExistsInSource(projectGroupId));
            destination.EventNotificationSubscription.Filter.ProjectGroups.AddRange(unremappedProjectGroups);

            var unremappedEnvironments =
                existing.EventNotificationSubscription.Filter.Environments.Where(environmentId => !context.IdentityMap.ExistsInSource(environmentId));
            destination.EventNotificationSubscription.Filter.Environments.AddRange(unremappedEnvironments);

            var unremappedTenants =
                existing.EventNotificationSubscription.Filter.Tenants.Where(tenantId => !context.IdentityMap.ExistsInSource(tenantId.Value));
            destination.EventNotificationSubscription.Filter.Tenants.AddRange(unremappedTenants);

            var unremappedTags =
                existing.EventNotificationSubscription.Filter.Tags.Where(tag => !context.IdentityMap.ExistsInSource(tag));
            // An empty existing list appends nothing, leaving the remapped destination tags
            // unchanged.
            destination.EventNotificationSubscription.Filter.Tags.AddRange(unremappedTags);
        }
    }
}
