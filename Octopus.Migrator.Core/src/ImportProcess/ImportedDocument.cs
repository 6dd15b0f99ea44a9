/*
 * Wraps one exported JSON document. The constructor keeps it as a compact string, resolves its
 * "$type" to a CLR type, and works out the entity type, key type, source id, space id and display
 * name. Import, ImportWithId and ImportExportModel each deserialize from a fresh reader over that
 * string with the supplied serializer. When the stored type is an export model mapped to another
 * entity, a request for that entity goes through ExportModelMapper. DecryptAsBytes and
 * DecryptAsBase64 read values by JSON path and decrypt encrypted objects with the source master
 * key.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;
using Octopus.Core.Serialization;
using Octopus.Core.Serialization.ExportModel;
using Octopus.Core.Util;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Data.Model.Configuration;
using Octopus.Migrator.Core.Util;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Spaces.Console;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class ImportedDocument : IImportedDocumentMetadata
    {
        private readonly JsonSerializer serializer;
        private readonly IMasterKeyEncryption sourceMasterKeyEncryption;

        /// <summary>
        /// The CLR type named by "$type"; it differs from DocumentType when it is an export model
        /// mapped to an entity.
        /// </summary>
        private readonly Type importedType;

        public ImportedDocument(JObject instance, JsonSerializer serializer, IMasterKeyEncryption sourceMasterKeyEncryption)

        {
            JsonString = instance.ToString(Formatting.None);
            this.serializer = serializer;
            this.sourceMasterKeyEncryption = sourceMasterKeyEncryption;

            var serializedTypeName = instance.Value<string>("$type");
            ReflectionUtils.SplitFullyQualifiedTypeName(serializedTypeName, out var typeName, out var assemblyName);
            importedType = TypeConversionBinder.Instance.BindToType(assemblyName, typeName);
            // Throws ArgumentException when the binder cannot resolve the type.
            if (importedType == null)
            {
                throw new ArgumentException("$type contained " + serializedTypeName);
            }

            // When ExportModelMapper maps the imported type to an entity type, that entity becomes
            // DocumentType; otherwise the imported type itself is used.
            var exportedEntityType = ExportModelMapper.GetEntityType(importedType);
            if (exportedEntityType != null)
            {
                DocumentType = exportedEntityType;
            }
            else
            {
                DocumentType = importedType;
            }

            // Takes the one generic interface whose name starts with "IId" and returns its single
            // type argument; Single throws if the type has none, or more than one, such interface.
            DocumentKeyType = DocumentType.GetInterfaces()
                .Single(i => i.Name.StartsWith("IId") && i.GenericTypeArguments.Any()).GetGenericArguments().Single();

            SourceId = instance.Value<string>("Id");
            SourceSpaceId = instance.Value<string>("SpaceId").ToSpaceId();
            // The name falls back through Name, Username and ApiKeyHashed, then InternalName, and
            // finally "Private" when none is present.
            Name = GetDefaultName(instance) ?? GetSpaceName(instance);
        }

        public string SourceFilePath { get; private set; }
        public string SourceId { get; }
        public SpaceId? SourceSpaceId { get; }

        public string Name { get; }

        public Type DocumentType { get; }

        public Type DocumentKeyType { get; }

        public string JsonString { get; }

        /// <summary>
        /// Parses JsonString anew on each access, so changes to the returned object never reach the
        /// stored document.
        /// </summary>
        public JObject Json => (JObject)JObject.Parse(JsonString);

        public bool Deleted { get; }

        string GetDefaultName(JObject instance)
        {
            return instance.Value<string>("Name") ?? instance.Value<string>("Username") ??
                   instance.Value<string>("ApiKeyHashed");
        }

        string GetSpaceName(JObject instance)
        {
            return instance.Value<string>(nameof(SpaceResource.InternalName)) ?? "Private";
        }

        /// <summary>
        /// Records the path and returns this instance, so it can be chained after construction.
        /// </summary>
        public ImportedDocument FromSourceFile(string sourceFilePath)
        {
            SourceFilePath = sourceFilePath;
            return this;
        }

        public T Import<T>()
        {
            return ImportImpl<T>();
        }

        public TDocument ImportWithId<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>
        {
            return this.ImportImpl<TDocument>(obj => SetId(obj, id));
        }

        /// <summary>
        /// Looks for an instance property named Id with a public or non-public setter and assigns
        /// it. If there is none, configuration documents are left unchanged and any other type
        /// throws ArgumentException.
        /// </summary>
        static void SetId(object item, object id)
        {
            var settable = item.GetType().TryGetSettableProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if(settable != null)
            {
                settable.SetValue(item, id);
                return; 
            }

            if(item is not IConfigurationDocument)
            {
                throw new ArgumentException($"{item.GetType()} must have a private or public setter for its Id property");
            }
        }

        T ImportImpl<T>(Action<object> assignId = null)
        {
            using var reader = new StringReader(JsonString);
            using var jsonReader = new JsonTextReader(reader);
            
            // Example: if "$type" names an export model mapped to entity E, Import<E>()
            // deserializes the export model, assigns the id on it, then maps it to E. A request
            // for any other type deserializes straight into that type.
            if (ShouldImportWithExportModel<T>())
            {
                var imported = serializer.Deserialize(jsonReader, importedType);

                if (imported == null)
                {
                    return default(T);
                }

                assignId?.Invoke(imported);
                return (T)ExportModelMapper.Import(imported);
            }

            var deserialized = serializer.Deserialize<T>(jsonReader);
            
            // A null result returns default(T) and skips the id assignment.
            if (deserialized == null)
            {
                return default(T);
            }
            assignId?.Invoke(deserialized);
            return deserialized;
        }
        
        /// <summary>
        /// Deserialises the ImportedDocument to the ExportModel.
        /// </summary>
        public TExportModel ImportExportModel<TExportModel>()
        {
            using var reader = new StringReader(JsonString);
            using var jsonReader = new JsonTextReader(reader);
            // Always deserializes into the "$type" type, whatever DocumentType is, and then casts
            // to the requested type.
            var imported = serializer.Deserialize(jsonReader, importedType);

            if (imported == null)
            {
                return default(TExportModel);
            }

            return (TExportModel)imported;
        }

        private bool ShouldImportWithExportModel<T>()
        {
            return DocumentType != importedType && typeof(T) == DocumentType;
        }

        public byte[] DecryptAsBytes(string path)
        {
            // With errorWhenNoMatch false, a path that matches nothing yields null, and the method
            // returns null.
            var token = Json.SelectToken(path, false);

            if (token == null)
            {
                return null;
            }

            // A non-object token, such as a base64 string, is converted to bytes directly; an
            // object is read as EncryptedBytes and decrypted with the source master key.
            if (!(token is JObject tokenAsObject))
            {
                return token.Value<byte[]>();
            }

            var encryptedBytes = tokenAsObject.ToObject<EncryptedBytes>();
            return sourceMasterKeyEncryption.ToPlaintext(encryptedBytes);
        }

        public string DecryptAsBase64(string path)
        {
            byte[] bytes = DecryptAsBytes(path);
            return bytes == null ? null : Convert.ToBase64String(bytes);
        }
    }
}
