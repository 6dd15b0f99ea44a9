using System.Security.Cryptography;
using Newtonsoft.Json;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.RelationalStorage.Converters;
using Octopus.Core.Security.MasterKey;
using Octopus.Shared.Configuration;
using Octopus.TinyTypes.Json;

namespace Octopus.Server.Database;

/// <summary>
/// The SQL Server stand-in's documents, kept between runs of the start: the in-memory document
/// storage is written to Documents.json in the home folder when a run ends (the server stopping, or
/// a migrator verb finishing) and read back when the next begins. Sensitive values are written
/// encrypted with the master key, which is made once and kept beside it.
/// </summary>
class DocumentFile(InMemoryDocumentStorage storage, IHomeConfiguration home, IMasterKeyEncryption masterKey, IRelationalStorageSerializationConvertersRegistry converters)
{
    string FilePath => Path.Combine(home.HomeDirectory, "Documents.json");

    public static byte[] MasterKey(IHomeConfiguration home)
    {
        var path = Path.Combine(home.HomeDirectory, "MasterKey");
        if (!File.Exists(path))
            File.WriteAllText(path, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        return Convert.FromBase64String(File.ReadAllText(path));
    }

    public void Load()
    {
        if (!File.Exists(FilePath))
            return;
        using var reader = File.OpenText(FilePath);
        storage.Load(reader, Serializer());
    }

    public void Save()
    {
        using var writer = File.CreateText(FilePath);
        storage.Save(writer, Serializer());
    }

    /// <summary>Private setters written; documents and the values a document holds under a base type carry their type.</summary>
    JsonSerializer Serializer()
    {
        var settings = new JsonSerializerSettings
        {
            ContractResolver = new DocumentContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };
        converters.AddRelationalStorageSerializerSettings(settings, masterKey);
        settings.Converters.Add(new PersistenceTypedIdJsonConverter());
        settings.Converters.Add(new TinyTypeJsonConverter());
        settings.Converters.Add(new ReferenceCollectionJsonConverter());
        settings.Converters.Add(new ReadOnlyReferenceCollectionJsonConverter());
        return JsonSerializer.Create(settings);
    }
}
