using System.Security.Cryptography;
using Newtonsoft.Json;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;
using Octopus.Migrator.Core;
using Octopus.Shared.Configuration;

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

    /// <summary>
    /// The migrator's settings for exported documents (documents and the values a document holds under
    /// a base type carry their type), with every property written, private setters included.
    /// </summary>
    JsonSerializer Serializer()
    {
        var settings = JsonSettings.ForExportedFiles(masterKey, converters);
        settings.ContractResolver = new DocumentContractResolver();
        return JsonSerializer.Create(settings);
    }
}
