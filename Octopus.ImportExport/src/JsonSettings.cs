/*
 * Builds the Newtonsoft.Json serializers used for import/export and adds string-based helpers for
 * them. Both serializer factories start from the same base settings: CreateSimpleFileSerializer
 * uses them unchanged, while CreateDocumentSerializer adds domain converters and then lets the
 * relational-storage registry add its own, passing the master key encryption along. The extension
 * methods write documents as strings with a fixed newline and read them back from strings.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.RelationalStorage.Converters;
using Octopus.Core.Security.MasterKey;
using Octopus.TinyTypes.Json;

namespace Octopus.ImportExport;

public static class JsonExtensionMethods
{
    public static string SerializeWithConsistentLineEndings<T>(this JsonSerializer serializer, T document)
    {
        // Setting NewLine to "\n" makes the indented output use LF on every platform, so the same
        // document yields the same text on Windows and Linux.
        using (var stringWriter = new StringWriter {NewLine = "\n"})
        {
            using (var jsonWriter = new JsonTextWriter(stringWriter))
            {
                serializer.Serialize(jsonWriter, document);

                // The text is read before either writer is disposed.
                return stringWriter.ToString();
            }
        }
    }

    public static T Deserialize<T>(this JsonSerializer serializer, string json)
    {
        using (var stringReader = new StringReader(json))
        {
            using (var jsonReader = new JsonTextReader(stringReader))
                return serializer.Deserialize<T>(jsonReader);
        }
    }
}

public static class JsonSettings
{
    public static JsonSerializer CreateSimpleFileSerializer()
    {
        return JsonSerializer.CreateDefault(SimpleFileSettings());
    }

    public static JsonSerializer CreateDocumentSerializer(IMasterKeyEncryption encryption, IRelationalStorageSerializationConvertersRegistry convertersRegistry)
    {
        return JsonSerializer.CreateDefault(ExportedDocumentSettings(encryption, convertersRegistry));
    }

    static JsonSerializerSettings ExportedDocumentSettings(IMasterKeyEncryption encryption, IRelationalStorageSerializationConvertersRegistry convertersRegistry)
    {
        // A new settings object comes back from each SimpleFileSettings call, so adding converters
        // here does not affect the simple file serializer.
        var settings = SimpleFileSettings();
        settings.Converters.Add(new FeedConverter());
        settings.Converters.Add(new ControlConverter());
        settings.Converters.Add(new TriggerFilterConverter());
        settings.Converters.Add(new TriggerActionConverter());
        settings.Converters.Add(new WorkerPoolConverter());
        settings.Converters.Add(new RecurringScheduleConverter());
        settings.Converters.Add(new PersistenceTypedIdJsonConverter());

        // The registry's converters go after the ones above; Json.NET uses the first converter in
        // the list that accepts a type, so the earlier entries take precedence.
        convertersRegistry.AddRelationalStorageSerializerSettings(settings, encryption);

        return settings;
    }

    static JsonSerializerSettings SimpleFileSettings()
    {
        // TypeNameHandling.None means no $type metadata is written or honoured.
        // StringEnumConverter writes enums by name, and RoundtripKind keeps a DateTime's Kind
        // through serialization.
        return new JsonSerializerSettings
        {
            ContractResolver = new ExporterJsonContractResolver(),
            Converters = {new TinyTypeJsonConverter(), new StringEnumConverter()},
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            DateParseHandling = DateParseHandling.DateTimeOffset,
            TypeNameHandling = TypeNameHandling.None,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            Formatting = Formatting.Indented,
            SerializationBinder = TypeConversionBinder.Instance
        };
    }
}
