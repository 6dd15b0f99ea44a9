/*
 * Subclasses name the designator property and map its values to derived types. ReadJson buffers
 * the object into a JObject, picks the type, creates it through its parameterless constructor and
 * populates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Octopus.Server.Extensibility.JsonConverters;

/// <summary>
/// Reads JSON into the derived class of <typeparamref name="TBaseType"/> that the value of the
/// type-designating property names; writing is left to the default serializer.
/// </summary>
public abstract class InheritedClassConverter<TBaseType> : JsonConverter
{
    protected abstract IDictionary<string, Type> DerivedTypeMappings { get; }
    protected abstract string TypeDesignatingPropertyName { get; }

    public override bool CanWrite => false;

    /// <summary>
    /// Only the exact base type matches, so Populate on the derived instance does not enter this
    /// converter again.
    /// </summary>
    public override bool CanConvert(Type objectType) => typeof(TBaseType) == objectType;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var jo = JObject.Load(reader);
        // The property name is matched ignoring case, but the value is looked up with the
        // dictionary's own comparer. For example, "type": "foo" finds no "Foo" key unless that
        // comparer ignores case, and the lookup then throws.
        var designator = jo.Properties().FirstOrDefault(p => string.Equals(p.Name, TypeDesignatingPropertyName, StringComparison.OrdinalIgnoreCase))?.Value.ToString();
        if (designator == null || !DerivedTypeMappings.TryGetValue(designator, out var type))
            throw new JsonSerializationException($"Unable to determine the type of {typeof(TBaseType).Name} from '{TypeDesignatingPropertyName}': '{designator}'.");

        var target = Activator.CreateInstance(type)!;
        serializer.Populate(jo.CreateReader(), target);
        return target;
    }
}
