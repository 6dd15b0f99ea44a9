/*
 * Allocates ids by document type, either as a task or synchronously; TKey is the id's type.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;

namespace Octopus.Core.Persistence;

/// <summary>Allocates the id of a new document.</summary>
public interface IIdAllocator
{
    Task<TKey> AllocateIdAsync<TDocument, TKey>(CancellationToken cancellationToken) where TDocument : class, IId<TKey>;
    TKey AllocateId<TDocument, TKey>() where TDocument : class, IId<TKey>;
}
