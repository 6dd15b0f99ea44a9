/*
 * Represents a Kubernetes ConfigMap resource and a builder that creates one from a name, labels
 * and a JSON key/value string evaluated against variables. Getters pass the stored dictionaries
 * through normalising extensions, and they hide metadata that has no values. The builder returns
 * null instead of a map when the result has nothing worth emitting. Because the builder never sets
 * BinaryData, a built map exists only when it has both a name and at least one data entry.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Configmap
{
    class ConfigMap : IHasValue
    {
        IDictionary<string, string> data;
        IDictionary<string,string> binaryData;
        ObjectMeta metadata;

        public string ApiVersion => "v1";

        public string Kind => "ConfigMap";

        public IDictionary<string, string> Data
        {
            // The getter returns the raw dictionary passed through NullDictionaryWithWhitespace
            // and then EmptyNullDictionaryValues. Reads may therefore differ from what was set,
            // and HasValues sees only the normalised form.
            get => data.NullDictionaryWithWhitespace().EmptyNullDictionaryValues();
            set => data = value;
        }
        
        
        public IDictionary<string, string> BinaryData
        {
            get => binaryData.NullDictionaryWithWhitespace().EmptyNullDictionaryValues();
            set => binaryData = value;
        }
        
        public ObjectMeta Metadata
        {
            // Parsed as (metadata?.HasValues() ?? false) ? metadata : null. A null metadata, or
            // one whose HasValues is false, reads back as null.
            get => metadata?.HasValues() ?? false ? metadata : null;
            set => metadata = value;
        }

        /// <summary>
        /// A map counts as having values if it is named and has data entries, or if it has any
        /// binary data regardless of name. Name is read through the Metadata getter, so metadata
        /// whose own HasValues is false hides the name and fails the first test.
        /// </summary>
        public bool HasValues()
        {
            return (Metadata?.Name != null && Data != null && Data.Any()) ||
                   (BinaryData != null && BinaryData.Any());
        }
    }
    
    internal class ConfigMapBuilder
    {
        string name;
        string unevaluatedJson;
        IImmutableVariableDictionary variables;
        StringDictionary labels = null;
        public ConfigMapBuilder WithName(string value)
        {
            name = value;
            return this;
        }

        public ConfigMapBuilder WithUnevaluatedJsonKeyValues(string value)
        {
            unevaluatedJson = value;
            return this;
        }

        public ConfigMapBuilder WithVariables(IImmutableVariableDictionary value)
        {
            variables = value;
            return this;
        }

        public ConfigMapBuilder WithLabels(StringDictionary value)
        {
            labels = value;
            return this;
        }

        /// <summary>
        /// Data is deserialized from the unevaluated JSON using the supplied variables. Map then
        /// returns null instead of the map when HasValues fails, so callers must handle a null
        /// result. For example, a name with empty JSON yields null.
        /// </summary>
        public ConfigMap Build()
        {
            return new ConfigMap
            {
                    Data = unevaluatedJson.DeserializeJsonDictionary(variables),
                    Metadata = new ObjectMeta()
                    {
                        Name = name,
                        Labels = labels
                    }
                }
                .Map(s => s.HasValues() ? s : null);
        } 
    }
}
