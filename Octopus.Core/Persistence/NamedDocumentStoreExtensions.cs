using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Spaces;
using Octopus.Data.Model;

namespace Octopus.Core.Persistence;

public static class NamedDocumentStoreExtensions
{
    /// <summary>
    /// The documents whose names (any case) are among those given, within the message's space; a name
    /// that no document has fails the lookup, naming the kind of document.
    /// </summary>
    public static TDocument[] GetAllByNames<TDocument>(this IReadOnlyDocumentStore<TDocument, string> store, IEnumerable<string> names, string kind)
        where TDocument : class, IId, INamed
    {
        var given = names.ToArray();
        var found = store.InMessageSpace().Query().AsEnumerable()
            .Where(d => given.Any(n => string.Equals(n, d.Name, StringComparison.OrdinalIgnoreCase)))
            .ToArray();
        var unknown = given.Where(n => found.All(d => !string.Equals(n, d.Name, StringComparison.OrdinalIgnoreCase))).Select(n => $"'{n}'").ToArray();
        if (unknown.Length > 0)
            throw new EntityNotFoundException(unknown.Length == 1 ? $"The {kind} {unknown[0]} was not found." : $"The {kind}s {string.Join(", ", unknown)} were not found.");
        return found;
    }
}
