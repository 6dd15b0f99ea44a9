/*
 * Builds the Newtonsoft.Json settings used to write and read exported files. It combines a custom
 * contract resolver, typed-id, tiny-type and reference-collection converters, plus those from the
 * storage registry. It also sets ISO dates that keep their kind, DateTimeOffset parsing, embedded
 * type names and indented output. Reading goes through the shared TypeConversionBinder so that
 * registered type renames apply.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.RelationalStorage.Converters;
using Octopus.Core.Security.MasterKey;
using Octopus.Migrator.Core.ExportProcess;
using Octopus.TinyTypes.Json;

namespace Octopus.Migrator.Core
{
    public class JsonSettings
    {
        public static JsonSerializerSettings ForExportedFiles(IMasterKeyEncryption encryption, IRelationalStorageSerializationConvertersRegistry convertersRegistry)
        {
            var serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new ExporterJsonContractResolver()
            };
            serializerSettings.Converters.Add(new PersistenceTypedIdJsonConverter());
            // Newtonsoft uses the first converter in the list that accepts a type, so converters
            // added earlier win. The registry's converters receive the encryption service.
            convertersRegistry.AddRelationalStorageSerializerSettings(serializerSettings, encryption);
            serializerSettings.Converters.Add(new TinyTypeJsonConverter());
            serializerSettings.Converters.Add(new ReferenceCollectionJsonConverter());
            serializerSettings.Converters.Add(new ReadOnlyReferenceCollectionJsonConverter());
            serializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
            serializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind;
            serializerSettings.DateParseHandling = DateParseHandling.DateTimeOffset;
            // A $type is written only when the runtime type differs from the declared type. On
            // read, that name is resolved through the binder below.
            serializerSettings.TypeNameHandling = TypeNameHandling.Auto;
            // Type names are written without version or culture, so files still bind when assembly
            // versions differ.
            serializerSettings.TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple;
            serializerSettings.Formatting = Formatting.Indented;
            // The binder is a process-wide singleton, so conversions registered on it affect every
            // settings object built here.
            serializerSettings.SerializationBinder = TypeConversionBinder.Instance;

            return serializerSettings;
        }
    }
}
