/*
 * Compares two objects by serializing both into JSON tokens with one shared serializer and
 * checking them for deep equality. When they differ, a recursive walk builds readable text that
 * names the differing property paths, array length mismatches and changed values. Some differences
 * are tolerated, such as a null against an empty string. If every difference found is tolerated,
 * the objects still count as equivalent. The serializer settings set up the contract resolver,
 * enum and version converters, and converters for encrypted values that share one master key.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Octopus.CoreUtilities.Extensions;
using Octopus.Migrator.Core.ExportProcess;
using Octopus.Core.RelationalStorage.Converters;
using PropertyValueConverter = Octopus.Core.RelationalStorage.PropertyValueConverter;
using VariableConverter = Octopus.Core.RelationalStorage.VariableConverter;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public static class DeepObjectComparer
    {
        /// <summary>
        /// Compares two objects by their JSON form and, when they differ, describes what the differences are.
        /// </summary>
        internal static bool ObjectsAreEquivalent(object oldObj, object newObj, out string differences)
        {
            // A JObject is used as it stands, and any other object is serialized with the shared
            // serializer. This way the resolver and converters shape both sides the same way
            // before they are compared.
            var oldJson = (oldObj as JObject) ?? JObject.FromObject(oldObj, Serializer.Value);
            var newJson = (newObj as JObject) ?? JObject.FromObject(newObj, Serializer.Value);

            differences = null;

            // Fast path: when the two are deeply equal, differences stays null.
            if (JToken.DeepEquals(oldJson, newJson)) return true;

            // The walk can return null or empty when every difference is tolerated, so the method
            // reports equivalent even though DeepEquals failed.
            differences = DumpDifferences("", oldJson, newJson);
            return String.IsNullOrEmpty(differences);
        }

        /// <summary>
        /// Returns null when no difference is worth reporting, otherwise the text for the
        /// differences at this level and below. The prefix is the dotted path of the enclosing
        /// properties.
        /// </summary>
        private static string DumpDifferences(string prefix, JToken oldToken, JToken newToken)
        {
            // Are we comparing objects?
            if (oldToken is JObject oldObject && newToken is JObject newObject)
            {
                var oldProperties = oldObject.Properties().Select(p => p.Name).ToList();
                var newProperties = newObject.Properties().Select(p => p.Name).ToList();

                // Compared by name only. For example, old {A,B} against new {B,C} at the root
                // gives missing A and added C.
                var missing = oldProperties.Except(newProperties).ToList();
                var added = newProperties.Except(oldProperties).ToList();

                if (missing.Any() || added.Any())
                {
                    // Reports every added and removed name together and does not descend further.
                    // With the example above this yields "Properties added or removed +C -A".
                    return $"Properties added or removed +{string.Join(",", added.Select(a => prefix + a))} -{string.Join(",", missing.Select(a => prefix + a))}";
                }

                // The name sets are equal at this point, so the properties are paired by position
                // and only pairs whose values differ are kept.
                var differences = oldObject.Properties()
                    .Zip(newObject.Properties(), (a, b) => new { a, b })
                    .Where(x => !JToken.DeepEquals(x.a.Value, x.b.Value))
                    .ToList();

                if (differences.Any())
                {
                    // Builds nested paths: under prefix "" a property Name gives "Name", and below
                    // it Inner gives "Name.Inner".
                    var results = differences
                        .Select(v => DumpDifferences((string.IsNullOrWhiteSpace(prefix) ? "" : prefix + ".") + v.a.Name, v.a.Value, v.b.Value)).WhereNotNull()
                        .ToList();
                    if (!results.Any()) return null;

                    return string.Join("\n", results);
                }

                return null;
            }

            // Are we comparing arrays?
            if (oldToken is JArray oldArray && newToken is JArray newArray)
            {
                // A length mismatch stops the comparison, and items are not matched up.
                if (oldArray.Count != newArray.Count)
                {
                    return prefix + " different length";
                }

                // Items are paired by index and passed down with the array's own prefix, so item
                // messages do not include an index.
                var differences = oldArray
                    .Zip(newArray, (a, b) => new { a, b })
                    .Where(x => !JToken.DeepEquals(x.a, x.b))
                    .ToList();

                if (differences.Any())
                {
                    var results = differences
                        .Select(v => DumpDifferences(prefix, v.a, v.b))
                        .Where(x => !string.IsNullOrEmpty(x)).ToList();
                    if (!results.Any()) return null;

                    return string.Join(",", results);
                }

                return null;
            }

            if (oldToken is JValue oldValue && newToken is JValue newValue)
            {
                // Converters may turn a null into an empty string, so treat those as equal
                if (oldValue.Value == null && newValue.Type == JTokenType.String && newValue.Value<string>() == String.Empty) return null;
                // The same tolerance applies in the other direction, with an empty old string
                // against a null new value.
                if (newValue.Value == null && oldValue.Type == JTokenType.String && oldValue.Value<string>() == String.Empty) return null;
                if (ReferenceEquals(oldValue.Value, newValue.Value)) return null;

                // For example, prefix "Name" with values a and b gives "Name: 'a' != 'b'", and a
                // null value prints as null.
                return prefix + ": '" + (oldValue.Value ?? "null") + "' != '" + (newValue.Value ?? "null") +
                       "'";
            }

            // Reached when the token kinds differ, such as an object against an array, or a value
            // against an object.
            return "Couldn't compare " + oldToken.GetType().Name + " and " + newToken.GetType().Name;
        }

        private static JsonSerializer BuildSerializer()
        {
            return JsonSerializer.Create(GetSerializerSettings());
        }

        internal static JsonSerializerSettings GetSerializerSettings()
        {
            // One master key is passed to all three converters that read or write encrypted
            // values.
            var masterKey = Octopus.Core.Security.MasterKey.StoredMasterKeyEncryption.FromPassword("<master-key-password>", false);

            // TypeNameHandling.Auto writes type names where the declared type differs from the
            // runtime type. Dates are kept in ISO format with their original kind.
            return new JsonSerializerSettings
            {
                ContractResolver = new ExporterJsonContractResolver(),
                Converters =
                {
                    new VersionConverter(),
                    new StringEnumConverter(),
                    new PropertyValueConverter(masterKey),
                    new VariableConverter(masterKey),
                    new EncryptedSensitiveStringConverter(masterKey)
                },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Include
            };
        }


        /// <summary>
        /// Built on first use and then shared by every comparison.
        /// </summary>
        internal static readonly Lazy<JsonSerializer> Serializer = new Lazy<JsonSerializer>(BuildSerializer);
    }
}
