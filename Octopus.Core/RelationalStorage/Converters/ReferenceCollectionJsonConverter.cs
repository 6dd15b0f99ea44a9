using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>
/// Writes a reference collection as a JSON array, and reads it from an array or from the
/// comma-separated string older documents keep.
/// </summary>
public class ReferenceCollectionJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => IsReferenceCollection(objectType);

    static bool IsReferenceCollection(Type type)
    {
        for (var t = type; t != null; t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ReferenceCollection<>))
                return true;
        return false;
    }

    protected static Type ElementType(Type collectionType)
    {
        for (var t = collectionType; t != null; t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ReferenceCollection<>))
                return t.GetGenericArguments()[0];
        return collectionType.GetGenericArguments().Single();
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        => Read(reader, objectType, serializer);

    protected static object? Read(JsonReader reader, Type collectionType, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;
        var elementType = ElementType(collectionType);
        var token = JToken.Load(reader);
        var items = token.Type == JTokenType.String
            ? token.Value<string>()!.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(s => (JToken)s)
            : token.Children();
        var concrete = collectionType.IsInterface ? typeof(ReferenceCollection<>).MakeGenericType(elementType) : collectionType;
        var collection = Activator.CreateInstance(concrete)!;
        var add = concrete.GetMethod("Add", [elementType])!;
        foreach (var item in items)
            add.Invoke(collection, [item.ToObject(elementType, serializer)]);
        return collection;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        foreach (var item in (IEnumerable)value!)
            serializer.Serialize(writer, item);
        writer.WriteEndArray();
    }
}
