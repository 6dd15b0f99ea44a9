/*
 * Wraps a sequence of strings, or of any item type, in a new ReferenceCollection built from it.
 */
using System.Collections.Generic;

namespace Octopus.Server.MessageContracts.Extensions;

public static class ReferenceCollectionExtensionMethods
{
    public static ReferenceCollection ToReferenceCollection(this IEnumerable<string> items) => new ReferenceCollection(items);

    public static ReferenceCollection<T> ToReferenceCollection<T>(this IEnumerable<T> items) => new ReferenceCollection<T>(items);
}
