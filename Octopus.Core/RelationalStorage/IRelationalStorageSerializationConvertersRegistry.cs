using Newtonsoft.Json;
using Octopus.Core.Security.MasterKey;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// The converters that documents are stored with, keyed to an encryption for their sensitive values.
/// </summary>
public interface IRelationalStorageSerializationConvertersRegistry
{
    void AddRelationalStorageSerializerSettings(JsonSerializerSettings settings, IMasterKeyEncryption encryption);
}
