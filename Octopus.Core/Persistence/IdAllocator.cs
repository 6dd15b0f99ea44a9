using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Util;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Core.Persistence;

/// <summary>Allocates ids as the document store of the type does: the type's table name and the table's next number.</summary>
public class IdAllocator : IIdAllocator
{
    readonly IOctopusKeyAllocator keyAllocator;
    readonly TableNameProvider tableNameProvider;

    public IdAllocator(InMemoryDocumentStorage documents) : this(documents, new TableNameProvider())
    {
    }

    public IdAllocator(IOctopusKeyAllocator keyAllocator, TableNameProvider tableNameProvider)
    {
        this.keyAllocator = keyAllocator;
        this.tableNameProvider = tableNameProvider;
    }

    /// <summary>
    /// Allocation is synchronous; the returned task is already complete.
    /// </summary>
    public Task<TKey> AllocateIdAsync<TDocument, TKey>(CancellationToken cancellationToken) where TDocument : class, IId<TKey>
        => Task.FromResult(AllocateId<TDocument, TKey>());

    public TKey AllocateId<TDocument, TKey>() where TDocument : class, IId<TKey> => (TKey)AllocateId(typeof(TDocument), typeof(TKey));

    public object AllocateId(Type documentType, Type keyType)
    {
        var tableName = tableNameProvider.For(documentType);
        var number = keyAllocator.NextId(tableName);
        // A table named "T" whose next number is 7 gives "Ts-7"; tiny string ids wrap that name.
        var name = $"{tableName}s-{number}";
        // Guid keys ignore the name but still use up a number.
        return keyType == typeof(string) ? name
            : keyType == typeof(int) ? (int)number
            : keyType == typeof(long) ? number
            : keyType == typeof(Guid) ? Guid.CreateVersion7()
            : typeof(TinyType<string>).IsAssignableFrom(keyType) ? TinyType<string>.Create(keyType.ToDatabaseKeyType(), name)
            : typeof(TinyType<Guid>).IsAssignableFrom(keyType) ? TinyType<Guid>.Create(keyType, Guid.CreateVersion7())
            : throw new NotSupportedException($"Ids of type {keyType.Name} cannot be allocated");
    }
}
