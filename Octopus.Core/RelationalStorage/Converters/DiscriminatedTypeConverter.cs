using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>
/// Reads an abstract document type as the concrete type that its discriminator property names:
/// the type deriving from TBase called "{value}" or "{value}{TBase}".
/// </summary>
public abstract class DiscriminatedTypeConverter<TBase>(string discriminatorProperty) : JsonConverter
{
    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType) => objectType == typeof(TBase);

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var json = JObject.Load(reader);
        var discriminator = json.GetValue(discriminatorProperty, StringComparison.OrdinalIgnoreCase)?.ToString();
        var concrete = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => a.IsDynamic ? [] : a.GetTypes())
            .FirstOrDefault(t => !t.IsAbstract && typeof(TBase).IsAssignableFrom(t) &&
                                 (t.Name == discriminator || t.Name == discriminator + typeof(TBase).Name));
        if (concrete == null)
            throw new JsonSerializationException($"No {typeof(TBase).Name} type for {discriminatorProperty} '{discriminator}'");

        return json.ToObject(concrete, serializer);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
}
