using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Spaces;
using Octopus.Core.RelationalStorage;
using Octopus.Data.Model;

namespace Octopus.Core.Persistence.Slugs;

/// <summary>
/// Derives a slug from a name (lower case, runs of other characters made one dash), numbered
/// ("-1", "-2", …) while another document of the scope already has it.
/// </summary>
public class SlugProvider<TDocument, TKey>(IOctopusQueryExecutor queryExecutor) : ISlugProvider<TDocument, TKey> where TDocument : class, IId<TKey>, IHaveSlug
{
    public Task<string> DeriveSlugFromName(string name, SlugScoping scoping, CancellationToken cancellationToken)
    {
        var baseSlug = Regex.Replace(name.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
        var taken = queryExecutor.Query<TDocument>().AsEnumerable()
            .Where(d => scoping.SpaceId == null || d is not IMayHaveSpace s || s.SpaceId == scoping.SpaceId)
            .Select(d => d.Slug)
            .ToHashSet();
        var slug = baseSlug;
        for (var i = 1; taken.Contains(slug); i++)
            slug = $"{baseSlug}-{i}";
        return Task.FromResult(slug);
    }
}
