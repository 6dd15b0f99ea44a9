/*
 * Models Kubernetes object metadata: a name plus label and annotation maps, each read back through
 * normalizing helpers and checked by validity flags that YamlIgnore keeps out of YAML. The raw
 * setters take loosely typed input and store it in the same backing fields. Their getters return
 * null, so they only serve as inputs.
 */
using Octopus.Kubernetes.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    class ObjectMeta: IHasValue
    {
        private string name;
        private IDictionary<string, string> labels;
        private StringDictionary annotations;
        
        public string Name {
            get =>  name.GetTrimmedOrNullField();
            set => name = value;
        }
        [YamlIgnore]
        public bool NameValid => Name.IsVariableOrRegex(ResourceValidation.Dns1123SubDomainRegex);
        public StringDictionary Labels { 
            get => labels.NullDictionaryWithWhitespace().TrimDictionaryKeys().EmptyNullDictionaryValues().Map(dict => new StringDictionary(dict));
            set => labels = value;
        }
        public IDictionary<string, object> LabelsRaw
        {
            get => null;
            // Each label value is turned into text, with null becoming empty, and then trimmed. A
            // null input leaves the labels as an empty StringDictionary, because that constructor
            // returns early on null.
            set => labels = new StringDictionary(value?.ToDictionary(k => k.Key, v => (v.Value?.ToString() ?? string.Empty).GetTrimmedOrEmptyField()));
        }

        [YamlIgnore]
        public bool LabelsValid => Labels?.All(l => l.IsValidLabel()) ?? true;

        public StringDictionary Annotations {
            get => annotations.NullDictionaryWithWhitespace().TrimDictionaryKeys().EmptyNullDictionaryValues().Map(dict => new StringDictionary(dict)).NullEmptyDictionary();
            set => annotations = value;
        }
        public IEnumerable<KeyValueOption> AnnotationsRaw
        {
            get => null;
            // Duplicate keys among the options make ToDictionary throw.
            set => annotations = value?.ToDictionary(k => k.Key, v => v.Value).Map(dict => new StringDictionary(dict));            
        }
        [YamlIgnore]
        public bool AnnotationsValid => Annotations?.All(a => a.Key.Split('/').All(k => k.IsVariableOrRegex(ResourceValidation.LabelKeyRegex))) ?? true;
        
        /// <summary>
        /// Only the name and annotations count here, so labels alone do not give the metadata
        /// values.
        /// </summary>
        public bool HasValues()
        {
            return Name != null ||
                   Annotations != null;
        }
    }
}
