using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;

namespace Octopus.Core.Persistence;

/// <summary>Allocates ids as the document store of the type does.</summary>
public class IdAllocator(InMemoryDocumentStorage documents) : IIdAllocator
{
    public Task<TKey> AllocateIdAsync<TDocument, TKey>(CancellationToken cancellationToken) where TDocument : class, IId<TKey>
        => new InMemoryDocumentStore<TDocument, TKey>(documents).AllocateId(cancellationToken);

    public TKey AllocateId<TDocument, TKey>() where TDocument : class, IId<TKey>
        => new InMemoryDocumentStore<TDocument, TKey>(documents).AllocateId(CancellationToken.None).GetAwaiter().GetResult();
}
