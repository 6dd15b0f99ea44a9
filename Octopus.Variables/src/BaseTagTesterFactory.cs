/*
 * Turns a set of tags, or tag ids and names, into testers that check tag rules, using a full tag
 * catalogue that a subclass supplies either synchronously or asynchronously. Each For overload
 * wraps that catalogue in an AvailableTags limited to the requested tags. The tenant tester
 * variants pass every non-null tenant along with the whole catalogue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Variables
{
    public abstract class BaseTagTesterFactory
    {
        protected abstract AllTags AllTags();
        protected abstract Task<AllTags> AllTagsAsync(CancellationToken cancellationToken);

        public TagTester For(IEnumerable<TenantTag> tags)
        {
            if (tags == null)
                throw new ArgumentNullException(nameof(tags));
            
            return new TagTester(new AvailableTags(AllTags(), tags.ToArray()));
        }
        
        public TagTester For(IEnumerable<TagCanonicalIdOrName> tagIdsOrNames)
        {
            if (tagIdsOrNames == null)
                throw new ArgumentNullException(nameof(tagIdsOrNames));

            // Ids and names go into a set so that each catalogue tag is checked by membership.
            // Catalogue tags that match none of them drop out, and requested ids or names with no
            // catalogue tag are simply ignored.
            var setOfTagIdsOrNames = new TagCanonicalIdOrNameSet(tagIdsOrNames);

            // Filter out tags that don't match the requested IDs or names
            var filteredTags = AllTags().All.Where(tag => setOfTagIdsOrNames.Contains(tag));

            return new TagTester(
                new AvailableTags(AllTags(),
                    filteredTags.ToArray()
                ));
        }

        public ITenantTagTester TenantTagTesterFor(params TenantTags[] tenants)
        {
            return new TenantTagTester(tenants.WhereNotNull().ToArray(), AllTags());
        }

        public async Task<ITenantTagTester> TenantTagTesterForAsync(CancellationToken cancellationToken, params TenantTags[] tenants)
        {
            return new TenantTagTester(tenants.WhereNotNull().ToArray(), await AllTagsAsync(cancellationToken));
        }
    }
}
