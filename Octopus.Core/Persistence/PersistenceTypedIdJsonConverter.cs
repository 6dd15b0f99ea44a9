using System;
using System.Linq;
using Newtonsoft.Json;

namespace Octopus.Core.Persistence;

/// <summary>
/// Writes a persistence-typed id as its legacy string; reads it back as the database id of the
/// declared id type.
/// </summary>
public class PersistenceTypedIdJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => typeof(IPersistenceTypedId).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        => writer.WriteValue(((IPersistenceTypedId?)value)?.ToLegacyStringId());

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var concrete = objectType.IsAbstract || objectType.IsInterface
            ? objectType.Assembly.GetTypes().First(t => !t.IsAbstract && objectType.IsAssignableFrom(t) && typeof(IDatabaseId).IsAssignableFrom(t))
            : objectType;
        return Activator.CreateInstance(concrete, (string)reader.Value!);
    }
}
