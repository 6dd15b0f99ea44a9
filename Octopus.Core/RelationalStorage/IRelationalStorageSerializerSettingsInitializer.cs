using Newtonsoft.Json;
using Octopus.Core.Security.MasterKey;

namespace Octopus.Core.RelationalStorage;

/// <summary>Sets up serializer settings as the store writes documents, sensitive values encrypted with the given encryption.</summary>
public interface IRelationalStorageSerializerSettingsInitializer
{
    void Initialize(JsonSerializerSettings settings, IMasterKeyEncryption encryption);
}
