// Stand-in for Octopus.TinyTypes (not served): writes a tiny type as its bare value and reads it back.
using System;
using Newtonsoft.Json;

namespace Octopus.TinyTypes.Json;

public class TinyTypeJsonConverter : JsonConverter
{
    // An abstract tiny type cannot be made, so it is left to a converter that picks its concrete type.
    public override bool CanConvert(Type objectType) => !objectType.IsAbstract && ValueType(objectType) != null;

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null) return null;
        var valueType = ValueType(objectType)!;
        var value = serializer.Deserialize(reader, valueType)!;
        return typeof(TinyType<>).MakeGenericType(valueType).GetMethod(nameof(TinyType<string>.Create), [typeof(Type), valueType])!
            .Invoke(null, [objectType, value]);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }
        serializer.Serialize(writer, value.GetType().GetProperty("Value")!.GetValue(value));
    }

    static Type? ValueType(Type objectType)
    {
        for (var type = objectType; type != null; type = type.BaseType)
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(TinyType<>))
                return type.GetGenericArguments()[0];
        return null;
    }
}
