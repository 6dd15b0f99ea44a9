/*
 * Turns any object into master-key-encrypted JSON bytes and back, for storing values in a cache.
 * Serialize sends JSON through a text writer and a stream writer into a ciphertext stream wrapped
 * around a memory buffer. Deserialize reads the bytes back through a plaintext stream. Both
 * directions share one static settings object, with TinyType and NodaTime support, so the two stay
 * symmetric.
 */
using System.IO;
using Octopus.Core.Security.MasterKey;
using Newtonsoft.Json;
using NodaTime;
using NodaTime.Serialization.JsonNet;
using Octopus.TinyTypes.Json;

namespace Octopus.Observability.Caching;

public class EncryptedCacheSerializer
{
    private static readonly JsonSerializerSettings SerializerSettings = CreateSerializerSettings();
    private readonly IMasterKeyEncryption encryption;

    public EncryptedCacheSerializer(IMasterKeyEncryption encryption)
    {
        this.encryption = encryption;
    }

    private static JsonSerializerSettings CreateSerializerSettings()
    {
        var settings = new JsonSerializerSettings
        {
            Converters = [new TinyTypeJsonConverter()]
        };
        return settings.ConfigureForNodaTime(DateTimeZoneProviders.Tzdb);
    }

    public byte[] Serialize<T>(T obj)
    {
        using var ms = new MemoryStream();
        // The inner using block has to close before ms.ToArray, so that the JSON and stream
        // writers flush into the encryption stream before the buffer is copied.
        using (var encryptedStream = encryption.WriteCiphertextTo(ms, false))
        using (var keyStreamWriter = new StreamWriter(encryptedStream))
        using (var keyTextWriter = new JsonTextWriter(keyStreamWriter))
        {
            JsonSerializer.Create(SerializerSettings).Serialize(keyTextWriter, obj);
        }

        return ms.ToArray();
    }

    public T Deserialize<T>(byte[] encryptedData)
    {
        using var ms = new MemoryStream(encryptedData);
        using var encryptedStream = encryption.ReadAsPlaintext(ms, false);
        using var keyStreamReader = new StreamReader(encryptedStream);
        using var keyTextReader = new JsonTextReader(keyStreamReader);
        return JsonSerializer.Create(SerializerSettings).Deserialize<T>(keyTextReader);
    }
}
