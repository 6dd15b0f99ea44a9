using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;

namespace Octopus.Core.Persistence.Slugs;

public interface ISlugProvider<TDocument, TKey> where TDocument : class, IId<TKey>
{
    Task<string> DeriveSlugFromName(string name, SlugScoping scoping, CancellationToken cancellationToken);
}
