/*
 * Serializes a variable as its own fields, swapping a sensitive non-null value for the base64 of
 * its UTF-8 ciphertext, and reverses the swap when reading.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Security.MasterKey;
using Octopus.Variables;

namespace Octopus.Core.RelationalStorage;

/// <summary>Writes a variable with its fields; the value of a sensitive one as its ciphertext (base64), and reads it back.</summary>
public class VariableConverter(IMasterKeyEncryption encryption) : JsonConverter<VariableDeclaration>
{
    public override void WriteJson(JsonWriter writer, VariableDeclaration? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        var json = JObject.FromObject(value);
        // A sensitive variable with a null value is written unchanged.
        if (value.IsSensitive && value.Value != null)
            json[nameof(VariableDeclaration.Value)] = Convert.ToBase64String(encryption.ToCiphertext(Encoding.UTF8.GetBytes(value.Value)).Ciphertext);
        json.WriteTo(writer);
    }

    public override VariableDeclaration? ReadJson(JsonReader reader, Type objectType, VariableDeclaration? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var token = JToken.ReadFrom(reader);
        // A JSON null, or any other non-object token, reads as no variable.
        if (token is not JObject json)
            return null;
        // This first pass only learns IsSensitive; the value is then decrypted in the JSON and the
        // object is built again.
        var variable = json.ToObject<VariableDeclaration>()!;
        if (variable.IsSensitive && json.Value<string>(nameof(VariableDeclaration.Value)) is { } ciphertext)
            json[nameof(VariableDeclaration.Value)] = Encoding.UTF8.GetString(encryption.ToPlaintext(new EncryptedBytes(Convert.FromBase64String(ciphertext))));
        return json.ToObject<VariableDeclaration>();
    }
}
