/*
 * Pairs a tenant id with its tag strings. Exact duplicates are removed at construction. The list
 * is held privately and exposed only as read-only.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Variables
{
    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    public partial class TenantTags
    {
        public TenantTags(TenantId id, IEnumerable<string> tags)
        {
            Id = id;
            // Distinct uses the default comparer, which is case-sensitive.
            TagsList = tags.Distinct().ToList();
        }

        public TenantId Id { get; set; }
        
        List<string> TagsList { get; }
        public IReadOnlyCollection<string> Tags => TagsList;
    }
}
