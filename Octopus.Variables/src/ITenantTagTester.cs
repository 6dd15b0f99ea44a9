/*
 * Declares a check of tenant ids and tenant tags against rules, plus a flag for whether a tenant
 * is present.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Variables;
  public interface ITenantTagTester
{
    bool HasTenant { get; }
    bool AreRulesSatisfied(IReadOnlySet<TenantId> tenantIds, IReadOnlySet<TagCanonicalIdOrName> tenantTags, bool tenantRequired = false);
    /// <summary>
    /// Overload taking tags alone; blockUntenanted is false when omitted.
    /// </summary>
    bool AreRulesSatisfied(IReadOnlySet<TagCanonicalIdOrName> tenantTags, bool blockUntenanted = false);
}
