/*
 * Registers, for every ReferenceCollection property, a converter to a comma-joined string and a
 * comparer, so EF Core's change tracking sees edits to the collection's contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.Persistence.Database.ValueConverters;

public static class ReferenceCollectionValueConverterInstaller
{
    /// <summary>A reference collection is stored as its ids joined by commas.</summary>
    public static void Install(ModelConfigurationBuilder configurationBuilder, IEnumerable<Type> tinyTypes)
    {
        configurationBuilder.Properties<ReferenceCollection>().HaveConversion<ReferenceCollectionValueConverter, ReferenceCollectionValueComparer>();
    }

    /// <summary>
    /// For example, ids a and b become "a,b"; reading drops empty pieces, so an empty string gives
    /// an empty collection.
    /// </summary>
    class ReferenceCollectionValueConverter() : Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<ReferenceCollection, string>(
        v => string.Join(",", v),
        v => new ReferenceCollection(v.Split(',', StringSplitOptions.RemoveEmptyEntries)));

    /// <summary>
    /// Equal only when the ids match in the same order; the snapshot is a copy, so later changes to
    /// the tracked collection are detected.
    /// </summary>
    class ReferenceCollectionValueComparer() : ValueComparer<ReferenceCollection>(
        (a, b) => a!.SequenceEqual(b!),
        v => v.Aggregate(0, (hash, id) => HashCode.Combine(hash, id)),
        v => new ReferenceCollection(v));
}
