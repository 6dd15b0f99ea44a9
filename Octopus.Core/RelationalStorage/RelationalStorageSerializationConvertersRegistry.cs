/*
 * Registers the converters that encrypt sensitive values with one encryption, adding them to the
 * given settings. Initialize is the same call under the initializer interface.
 */
using Newtonsoft.Json;
using Octopus.Core.RelationalStorage.Converters;
using Octopus.Core.Security.MasterKey;

namespace Octopus.Core.RelationalStorage;

/// <summary>Sensitive values are written encrypted with the given encryption.</summary>
public class RelationalStorageSerializationConvertersRegistry : IRelationalStorageSerializationConvertersRegistry, IRelationalStorageSerializerSettingsInitializer
{
    public void AddRelationalStorageSerializerSettings(JsonSerializerSettings settings, IMasterKeyEncryption encryption)
    {
        // Each call appends, so calling twice on one settings object adds every converter twice.
        settings.Converters.Add(new PropertyValueConverter(encryption));
        settings.Converters.Add(new VariableConverter(encryption));
        settings.Converters.Add(new EncryptedSensitiveStringConverter(encryption));
        settings.Converters.Add(new Converters.PersistenceSettingsConverter());
    }

    public void Initialize(JsonSerializerSettings settings, IMasterKeyEncryption encryption) => AddRelationalStorageSerializerSettings(settings, encryption);
}
