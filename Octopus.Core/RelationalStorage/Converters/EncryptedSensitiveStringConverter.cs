using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Octopus.Core.Security.MasterKey;
using Octopus.Data.Model;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>Writes a sensitive string as the base64 of its ciphertext, and reads it back.</summary>
public class EncryptedSensitiveStringConverter(IMasterKeyEncryption encryption) : JsonConverter<SensitiveString>
{
    public override void WriteJson(JsonWriter writer, SensitiveString? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        using var buffer = new MemoryStream();
        using (var cipher = encryption.WriteCiphertextTo(buffer))
            cipher.Write(Encoding.UTF8.GetBytes(value.Value));
        writer.WriteValue(Convert.ToBase64String(buffer.ToArray()));
    }

    public override SensitiveString? ReadJson(JsonReader reader, Type objectType, SensitiveString? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        using var input = new MemoryStream(Convert.FromBase64String((string)reader.Value!));
        using var plain = encryption.ReadAsPlaintext(input);
        using var text = new StreamReader(plain, Encoding.UTF8);
        return new SensitiveString(text.ReadToEnd());
    }
}
