using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>
/// Reads a reference set declared read-only (IReadOnlyCollection or IReadOnlySet) as a reference
/// collection, from an array or a comma-separated string; it is written as any collection is.
/// </summary>
public class ReadOnlyReferenceCollectionJsonConverter : ReferenceCollectionJsonConverter
{
    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType)
        => objectType.IsGenericType && (objectType.GetGenericTypeDefinition() == typeof(IReadOnlyCollection<>) || objectType.GetGenericTypeDefinition() == typeof(IReadOnlySet<>));
}
