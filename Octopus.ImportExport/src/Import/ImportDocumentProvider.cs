/*
 * Turns the JSON documents of an export set back into model objects during an import. The
 * serializer uses a master key derived from the import password, so encrypted values in the
 * documents can be read. Each document is deserialized into its own type, or into its export model
 * when ExportModelMapper knows one, and that model is then mapped back. The abstract lifecycle and
 * environment types are first resolved from the JSON "Type" field. Each object's Id is replaced
 * with a newly allocated id or cleared, while the export set's id is returned alongside it in
 * ImportDocument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.RelationalStorage.Converters;
using Octopus.Core.Security.MasterKey;
using Octopus.Core.Serialization.ExportModel;
using Octopus.Core.Util;
using Octopus.Data.Model;
using Octopus.Data.Model.Configuration;
using Octopus.Shared;
using Octopus.Upgraders.ExportSet;

namespace Octopus.ImportExport.Import
{
    class ImportDocumentProvider : IDependencyDocumentProvider
    {
        /// <summary>
        /// Built once per provider from the password-derived key and shared by every
        /// deserialization.
        /// </summary>
        readonly JsonSerializer jsonSerializer;
        readonly IExportSet exportSet;
        readonly IIdAllocator idAllocator;

        public ImportDocumentProvider(IRelationalStorageSerializationConvertersRegistry convertersRegistry, IExportSet exportSet, SensitiveString password, IIdAllocator idAllocator)
        {
            this.exportSet = exportSet;
            this.idAllocator = idAllocator;

            var masterKey = StoredMasterKeyEncryption.FromPassword(password.Value, true);
            jsonSerializer = JsonSettings.CreateDocumentSerializer(masterKey, convertersRegistry);
        }

        public ImportDocument<TDocument, TKey> GetRequired<TDocument, TKey>(TKey id)
            where TDocument : class, IId<TKey>
        {
            // A missing id fails with ImportDocumentNotFoundException, which names both the id and
            // the document type.
            var file = exportSet.TryGet(id) ?? throw new ImportDocumentNotFoundException(id.ToString(), typeof(TDocument));
            return new ImportDocument<TDocument, TKey>(DeserializeDocument<TDocument, TKey>(file.JsonString), file.DocumentId.ConvertToDatabaseKeyType<TKey>());
        }

        public ImportDocument<TDocument, TKey>[] GetAll<TDocument, TKey>() where TDocument : class, IId<TKey>
        {
            var documentsAndIds = new List<ImportDocument<TDocument, TKey>>();
            // Documents are requested by the simple type name of TDocument, for example "Project"
            // for Project.
            foreach (var file in exportSet.GetAll(typeof(TDocument).Name))
            {
                // An entry with no JSON still yields an ImportDocument that carries its id and a
                // null document, so callers see every id in the set.
                if (file.JsonString == null)
                {
                    documentsAndIds.Add(new ImportDocument<TDocument, TKey>(default, file.DocumentId.ConvertToDatabaseKeyType<TKey>()));
                    continue;
                }

                var document = DeserializeDocument<TDocument, TKey>(file.JsonString);
                documentsAndIds.Add(new ImportDocument<TDocument, TKey>(document, file.DocumentId.ConvertToDatabaseKeyType<TKey>()));
            }

            return documentsAndIds.ToArray();
        }

        TDocument DeserializeDocument<TDocument, TKey>(string jsonString) where TDocument : class, IId<TKey>
        {
            using var reader = new StringReader(jsonString);
            using var jsonReader = new JsonTextReader(reader);

            // The concrete type must be chosen before deserializing. For lifecycle and environment
            // documents this means the JSON is parsed once by JObject and then read again by the
            // reader.
            var documentType = GetDocumentType<TDocument>(jsonString);
            var exportModelType = ExportModelMapper.GetExportModelType(documentType);
            var documentOrExportModel = jsonSerializer.Deserialize(jsonReader, exportModelType ?? documentType);

            // The id is set on the deserialized object, which may be the export model rather than
            // the document, before that model is mapped to TDocument.
            AllocateDocumentIdIfEntityFrameworkDocumentType<TDocument, TKey>(documentOrExportModel);

            return (TDocument)(exportModelType != null ? ExportModelMapper.Import(documentOrExportModel) : documentOrExportModel);
        }

        /// <summary>
        /// For LifecycleBase, "EphemeralEnvironment" selects EphemeralEnvironmentLifecycle, and any
        /// other value, including a missing field, selects Lifecycle. For
        /// DeploymentEnvironmentBase, "Parent" and "Ephemeral" select their matching types, and
        /// anything else falls back to StaticDeploymentEnvironment. Every other TDocument is
        /// returned unchanged.
        /// </summary>
        static Type GetDocumentType<TDocument>(string jsonString)
        {
            var documentType = typeof(TDocument);

            if (documentType == typeof(LifecycleBase))
            {
                var lifecycleType = JObject.Parse(jsonString)["Type"]?.ToString();

                switch (lifecycleType)
                {
                    case "EphemeralEnvironment":
                        return typeof(EphemeralEnvironmentLifecycle);
                    case "Progression":
                        return typeof(Lifecycle);
                    default:
                        return typeof(Lifecycle);
                }
            }

            if (documentType == typeof(DeploymentEnvironmentBase))
            {
                var environmentType = JObject.Parse(jsonString)["Type"]?.ToString();

                switch (environmentType)
                {
                    case "Static":
                        return typeof(StaticDeploymentEnvironment);
                    case "Parent":
                        return typeof(ParentDeploymentEnvironment);
                    case "Ephemeral":
                        return typeof(EphemeralDeploymentEnvironment);
                    default:
                        return typeof(StaticDeploymentEnvironment);
                }
            }

            return documentType;
        }

        /// <summary>
        /// When KeyCreation supports TDocument, a new id is drawn from the injected idAllocator.
        /// Otherwise the Id is set to null. In both cases the exported id is not kept on the object
        /// itself.
        /// </summary>
        void AllocateDocumentIdIfEntityFrameworkDocumentType<TDocument, TKey>(object documentOrExportModel) where TDocument : class, IId<TKey>
        {
            if (!KeyCreation.IsSupportedFor(typeof(TDocument)))
            {
                SetId(documentOrExportModel, null);
                return;
            }

            var allocateIdForDoc = idAllocator.AllocateId<TDocument, TKey>();
            SetId(documentOrExportModel, allocateIdForDoc);
        }

        /// <summary>
        /// Looks for a settable Id property, public or non-public. A type without one is accepted
        /// only if it implements IConfigurationDocument, and its id is then left as it is; any
        /// other type throws ArgumentException.
        /// </summary>
        static void SetId(object item, object id)
        {
            var idProperty = item.GetType().TryGetSettableProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (idProperty != null)
            {
                idProperty.SetValue(item, id);
                return;
            }

            if (item is IConfigurationDocument)
                return;

            throw new ArgumentException($"{item.GetType()} must have a private or public setter for its Id property");
        }

        /// <summary>
        /// Creates a provider for a single import from its export set, password and id allocator;
        /// Importer calls it inside the import's unit of work.
        /// </summary>
        public delegate ImportDocumentProvider Factory(IExportSet exportSet, SensitiveString password, IIdAllocator idAllocator);
    }

    /// <summary>
    /// A ControlledFailureException whose message gives the missing document's type name and id.
    /// </summary>
    internal class ImportDocumentNotFoundException : ControlledFailureException
    {
        public ImportDocumentNotFoundException(string id, Type type) : base($"The {type.Name} '{id}' couldn't be found in the export set")
        {
        }
    }
}
