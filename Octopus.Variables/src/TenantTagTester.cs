/*
 * Decides whether a scope, given as tenant ids and tenant tags, applies to the tenants passed in.
 * The constructor records the tenant ids and whether there are any. One TagTester per tenant is
 * built lazily on the first tag check and then reused; each tester is limited to the tags that
 * tenant carries. AreRulesSatisfied first tries a match by tenant id. Only if that fails does it
 * require every tenant to satisfy the tag rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Variables
{
    public class TenantTagTester : ITenantTagTester
    {
        readonly IReadOnlyList<TenantTags> tenants;
        readonly AllTags allTags;
        readonly Lazy<TagTester[]> allTagTesters;
        readonly TenantId[] tenantIdentifiers;

        public TenantTagTester(IReadOnlyList<TenantTags> tenants, AllTags allTags)
        {
            this.tenants = tenants;
            tenantIdentifiers = tenants.Select(tenant => tenant.Id).ToArray();
            this.allTags = allTags;

            HasTenant = tenantIdentifiers.Length > 0;
            allTagTesters = new Lazy<TagTester[]>(ConstructTagTesters);
        }

        public bool HasTenant { get; }

        TagTester[] ConstructTagTesters()
        {
            var tagTesters = new List<TagTester>();
            foreach (var t in tenants)
            {
                var tagCanonicalIdOrNames = new TagCanonicalIdOrNameSet(t.Tags);
                // Keeps only the known tags that this tenant carries, matched by id or canonical
                // name.
                var tenantTags = allTags.All.Where(tag => tagCanonicalIdOrNames.Contains(tag)).ToArray();
                var tagTester = new TagTester(new AvailableTags(allTags, tenantTags));

                tagTesters.Add(tagTester);
            }

            return tagTesters.ToArray();
        }

        public bool AreRulesSatisfied(IReadOnlySet<TenantId> tenantIds, IReadOnlySet<TagCanonicalIdOrName> tenantTags, bool tenantRequired = false)
        {
            if (!tenantIds.Any() && !tenantTags.Any())
            {
                // An unscoped rule applies unless a tenant is required and tenants are present.
                return !tenantRequired || !HasTenant;
            }

            // With one tenant, a match on its id is enough. With several tenants, every id must be
            // listed.
            if (tenantIdentifiers.Length == 1)
            {
                if (tenantIds.Contains(tenantIdentifiers[0])) return true;
            }
            else if (HasTenant && tenantIdentifiers.All(tenantId => tenantIds.Contains(tenantId)))
                return true;

            // With no tenants or no tags, there is nothing left to match by tag.
            if (!tenantIdentifiers.Any() || !tenantTags.Any()) return false;

            return allTagTesters.Value.All(tester => tester.AreRulesSatisfied(tenantTags));
        }
        public bool AreRulesSatisfied(IReadOnlySet<TagCanonicalIdOrName> tenantTags, bool blockUntenanted = false)
        {
            // Passes an empty tenant id set so that only tags are checked. blockUntenanted becomes
            // the tenantRequired flag.
            return AreRulesSatisfied(new ReferenceCollection<TenantId>(), tenantTags, blockUntenanted);
        }
    }
}
