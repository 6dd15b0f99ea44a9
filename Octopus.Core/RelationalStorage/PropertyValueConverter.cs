/*
 * Stores a property value as plain JSON text, or, when it is sensitive, as an object holding the
 * base64 of its UTF-8 ciphertext. Reading tells the two apart by the token's shape.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Security.MasterKey;
using Octopus.Variables;

namespace Octopus.Core.RelationalStorage;

/// <summary>Writes a property value as its text, or a sensitive one as its ciphertext ({"SensitiveValue": base64}), and reads both back.</summary>
public class PropertyValueConverter(IMasterKeyEncryption encryption) : JsonConverter<PropertyValue>
{
    const string SensitiveValue = nameof(SensitiveValue);

    public override void WriteJson(JsonWriter writer, PropertyValue? value, JsonSerializer serializer)
    {
        // A sensitive value that is null is written as {"SensitiveValue": null}, which reads back
        // as a sensitive null.
        if (value == null)
            writer.WriteNull();
        else if (!value.IsSensitive)
            writer.WriteValue(value.Value);
        else
            new JObject { [SensitiveValue] = value.Value == null ? null : Convert.ToBase64String(encryption.ToCiphertext(Encoding.UTF8.GetBytes(value.Value)).Ciphertext) }.WriteTo(writer);
    }

    public override PropertyValue? ReadJson(JsonReader reader, Type objectType, PropertyValue? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var token = JToken.ReadFrom(reader);
        if (token.Type == JTokenType.Null)
            return null;
        // Any non-object token is taken as non-sensitive text; an object is always sensitive, even
        // without the key.
        if (token is not JObject sensitive)
            return new PropertyValue(token.Value<string>(), false);
        var ciphertext = sensitive.Value<string>(SensitiveValue);
        // Decrypts the base64 ciphertext back to UTF-8 text.
        return new PropertyValue(ciphertext == null ? null : Encoding.UTF8.GetString(encryption.ToPlaintext(new EncryptedBytes(Convert.FromBase64String(ciphertext)))), true);
    }
}
