/*
 * Rewrites the identifier values inside export documents by passing each one through TryObscureId.
 * It overrides the base class's Handle hooks for single id properties, string reference
 * collections, typed reference collections and dictionaries of reference collections.
 * UpdateDocumentIds gives each document to the base UpdateDocument, using the export model where
 * one exists. For dictionaries, reflection picks a plain or an enum-keyed generic method. In the
 * enum-keyed one, ScopeField keys other than Project, Step and Machine keep their collections
 * unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Variables;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts;
using Octopus.Variables;

namespace Octopus.ImportExport.Export
{
    public class ExportDocumentIdWriter : ExportDocumentIdBase, IExportDocumentIdWriter
    {
        /// <summary>
        /// Only dictionary entries keyed by these scopes have their ids obscured; any other
        /// ScopeField key keeps its collection as it is.
        /// </summary>
        private static readonly ScopeField[] IncludedScopes = {ScopeField.Project, ScopeField.Step, ScopeField.Machine};
        /// <summary>
        /// Empty, so the Contains check in HandleProperty is false for every type and every
        /// writable id property gets obscured.
        /// </summary>
        private static readonly Type[] TypesThatShouldNotHaveIdPropertiesGenericallyObscured = [];

        public ExportDocumentIdWriter(IVariableTypeRegistry variableTypeRegistry) : base(variableTypeRegistry)
        {

        }

        /// <summary>
        /// Uses the export model when the document has one, so the ids are rewritten in the object
        /// that is later serialized; otherwise it uses the raw document.
        /// </summary>
        public void UpdateDocumentIds(ExportDocument[] documents, ITaskLog taskLog)
        {
            foreach (var document in documents)
            {
                var updatedDocument = document.ExportModelDocument ?? document.Document;
                UpdateDocument(updatedDocument, taskLog);
            }
        }

        /// <summary>
        /// A null value leaves the property untouched. Writable properties are set directly.
        /// Read-only ones are written through their backing field, and if no backing field is found
        /// the value stays as it was.
        /// </summary>
        protected override void HandleProperty(object document, string value, PropertyInfo idProperty)
        {
            // populate the backing field if no setter available
            if (value != null)
            {
                if (idProperty.CanWrite)
                {
                    idProperty.SetValue(document, TypesThatShouldNotHaveIdPropertiesGenericallyObscured.Contains(document.GetType()) ? value : TryObscureId(value), null);
                }
                else
                {
                    var backingField = idProperty.GetBackingField();
                    if (backingField != null)
                        backingField.SetValue(document, TryObscureId(value));
                }
            }
        }

        /// <summary>
        /// Null or empty collections are left alone. Otherwise each item is obscured into a new
        /// collection whose contents are swapped into the existing instance through ReplaceAll, so
        /// the document keeps the same collection object.
        /// </summary>
        protected override void HandleStringReferenceCollection(ReferenceCollection<string> items, PropertyInfo referenceCollectionProperty)
        {
            if (items != null && items.Any())
            {
                var collection = new ReferenceCollection<string>(items.Select(x => TryObscureId(x.ToString())));
                referenceCollectionProperty.PropertyType.GetMethod("ReplaceAll")!.Invoke(items, new object[] { collection });
            }
        }

        /// <summary>
        /// The element type is the property's first generic argument. The rewritten collection is
        /// then copied into the existing instance with ReplaceAll rather than by assigning the
        /// property.
        /// </summary>
        protected override void HandleTinyTypeReferenceCollection(object items, PropertyInfo referenceCollectionProperty)
        {
            if (items != null)
            {
                var collectionType = referenceCollectionProperty.PropertyType.GenericTypeArguments.First();
                var processedItems = TryObscureGenericReferenceCollection(collectionType, items);
                referenceCollectionProperty.PropertyType.GetMethod("ReplaceAll")!.Invoke(items, new object[] { processedItems });
            }
        }

        protected override void HandleKeyedReferenceCollection(object document, IDictionary dictionary, PropertyInfo dictionaryReferenceCollectionProperty)
        {
            if (dictionary != null)
            {
                // Enum keys go through the enum-aware method so the scope filtering in IsIncluded
                // applies; all other key types get every entry rewritten.
                var callMethod =
                    dictionaryReferenceCollectionProperty.PropertyType.GenericTypeArguments[0].IsEnum
                        ? nameof(UpdateEnumReferenceCollectionDictionary)
                        : nameof(UpdateDictionaryOfReferenceCollection);
                // GetMethod with only a name finds public members, so both target methods must
                // stay public. They are closed over the property's key and value types, and the
                // returned dictionary replaces the property value.
                var processedItems = GetType()
                    .GetMethod(callMethod)!
                    .MakeGenericMethod(dictionaryReferenceCollectionProperty.PropertyType.GetGenericArguments())
                    .Invoke(this, new object[] { dictionary });
                dictionaryReferenceCollectionProperty.SetValue(document, processedItems, null);
            }
        }

        /// <summary>
        /// Null throws and an empty dictionary comes back as is. ReferenceCollection values are
        /// each obscured into a new dictionary with the same keys. Other generic values go through
        /// TryObscureGenericReferenceCollection. Any other value type returns the input unchanged.
        /// </summary>
        public IDictionary<TKey, TValue> UpdateDictionaryOfReferenceCollection<TKey, TValue>(IDictionary<TKey, TValue> data) where TValue : class
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (!data.Any()) return data;
            var valueType = typeof(TValue);

            if (valueType == typeof(ReferenceCollection))
            {
                var result = new Dictionary<TKey, ReferenceCollection>();
                foreach (var pair in data)
                {
                    var collection = TryObscureReferenceCollection(pair.Value as ReferenceCollection);
                    result.Add(pair.Key, collection);
                }
                // The cast succeeds because this branch runs only when TValue is
                // ReferenceCollection.
                return result as IDictionary<TKey, TValue>;
            }

            if (valueType.IsGenericType)
            {
                var result = new Dictionary<TKey, TValue>();
                foreach (var pair in data)
                {
                    var collection = TryObscureGenericReferenceCollection(valueType.GenericTypeArguments.First(), pair.Value);
                    result.Add(pair.Key, collection as TValue);
                }
                return result;
            }
            return data;
        }

        /// <summary>
        /// Same as UpdateDictionaryOfReferenceCollection, except that entries IsIncluded rejects
        /// are copied across with their original values.
        /// </summary>
        public IDictionary<TKey, TValue> UpdateEnumReferenceCollectionDictionary<TKey, TValue>(IDictionary<TKey, TValue> data)
            where TKey : Enum where TValue : class
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (!data.Any()) return data;
            var valueType = typeof(TValue);

            if (valueType == typeof(ReferenceCollection))
            {
                var result = new Dictionary<TKey, ReferenceCollection>();
                foreach (var pair in data)
                {
                    if (IsIncluded(pair))
                    {
                        var collection = TryObscureReferenceCollection(pair.Value as ReferenceCollection);
                        result.Add(pair.Key, collection);
                    }
                    else
                    {
                        result.Add(pair.Key, pair.Value as ReferenceCollection);
                    }

                }
                return result as IDictionary<TKey, TValue>;
            }

            if (valueType.IsGenericType)
            {
                var result = new Dictionary<TKey, TValue>();
                foreach (var pair in data)
                {
                    if (IsIncluded(pair))
                    {
                        var collection = TryObscureGenericReferenceCollection(valueType.GenericTypeArguments.First(), pair.Value);
                        result.Add(pair.Key, collection as TValue);
                    }
                    else
                    {
                        result.Add(pair.Key, pair.Value);
                    }
                }
                return result;
            }
            return data;
        }

        /// <summary>
        /// Reflection is needed because the element type is only known at run time;
        /// RewriteGenericReferenceCollection is closed over it and invoked on this instance.
        /// </summary>
        private object TryObscureGenericReferenceCollection(Type referenceCollectionType, object? items)
        {
            var result = GetType()
                .GetMethod(nameof(RewriteGenericReferenceCollection))!
                .MakeGenericMethod(referenceCollectionType)
                .Invoke(this, new[] { items });
            return result!;
        }

        /// <summary>
        /// When the key type is ScopeField, the key is converted through its name to ScopeField and
        /// checked against IncludedScopes. Keys of any other enum type are always included.
        /// </summary>
        internal static bool IsIncluded<TKey, TValue>(KeyValuePair<TKey, TValue> k) where TKey : Enum where TValue : class
        {
            if (k.Key.GetType() == typeof(ScopeField))
            {
                return IncludedScopes.Contains(k.Key.ToString().ToEnum<ScopeField>());
            }

            return true;
        }
    }
}
