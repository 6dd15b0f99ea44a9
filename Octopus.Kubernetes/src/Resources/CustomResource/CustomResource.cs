/*
 * Turns raw Kubernetes YAML, possibly containing several documents, into one dictionary per
 * resource. Each resource gets the supplied labels merged into metadata.labels, and an optional
 * suffix appended to metadata.name. Dictionaries are changed in place, and any parsing failure is
 * rethrown with the full YAML attached. Blank input yields null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Octopus.Kubernetes;
using Octopus.Kubernetes.TypeConverters;
using Octopus.Server.Extensibility.HostServices.Infrastructure;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.CustomResource
{
    class CustomResource
    {
        const string Metadata = "metadata";
        const string Labels  = "labels";
        const string Name = "name";
        const string Kind = "kind";
        
        /// <summary>
        /// The delimiter pattern needs a line break on both sides of "---". A "---" on the very
        /// first line is not split off and stays in the first document. For example, "a: 1\n---\nb:
        /// 2" gives two documents, {a: 1} and {b: 2}.
        /// </summary>
        public static IEnumerable<IDictionary<object, object>> BuildCustomResource(string yaml, IDictionary<string, string> labels = null, string nameSuffix = null)
        {
            if (string.IsNullOrWhiteSpace(yaml))
                return null;

            var resources = new List<IDictionary<object, object>>();
            try
            {
                // KubernetesYaml is permitted to be a multidocument, so first split by document delimeter
                // then apply the other yaml transformations
                var documents = Regex.Split(yaml, @"(?:\r\n|\r|\n)---(?:\r\n|\r|\n)", RegexOptions.Multiline);
                // Empty pieces are skipped, and a fresh deserializer with the scalar node type
                // resolver is built for each document. Documents that deserialize to null are
                // dropped rather than added.
                foreach (var document in documents)
                {
                    if(string.IsNullOrEmpty(document))
                        continue;
                    
                    var deserializer = BuildDeserializer();
                    var resource = deserializer.Deserialize<Dictionary<object, object>>(document);

                    if (resource != null)
                    {
                        SetLabels(resource, labels);
                        SetNameSuffix(resource, nameSuffix);
                        resources.Add(resource);
                    }
                }
                
            }
            catch (Exception e)
            {
                throw new Exception("An exception was thrown while parsing the raw YAML resource definition.\nPlease ensure that the YAML is valid.\n" +
                                    $"The YAML is:\n{yaml}", e);
            }

            return resources;
        }

        static IDeserializer BuildDeserializer()
        {
            return new DeserializerBuilder()
                .WithNodeTypeResolver(new ScalarNodeTypeResolver())
                .Build();
        }

        /// <summary>
        /// The suffix is appended only when metadata is a dictionary and name is a non-blank
        /// string. For example, name "web" with suffix "-blue" becomes "web-blue". A missing, blank
        /// or non-string name leaves the resource unchanged.
        /// </summary>
        static IDictionary<object, object> SetNameSuffix(IDictionary<object,object> resource, string nameSuffix = null)
        {
            if (nameSuffix == null)
                return resource;

            if (resource.TryGetValue(Metadata, out var maybeMetaData))
            {
                if (maybeMetaData is IDictionary<object, object> metaData)
                {
                    if (metaData.TryGetValue(Name, out var maybeName))
                    {
                        if (maybeName is string existingName && !string.IsNullOrWhiteSpace(existingName))
                        {
                            metaData[Name] = metaData[Name]?.ToString() + nameSuffix;
                        }
                    }
                }
            }
            return resource;
        }
        
        /// <summary>
        /// This runs before the name suffix and always guarantees a metadata.labels dictionary,
        /// even when labels is null. Metadata or labels values that are not dictionaries are
        /// replaced with empty ones, discarding their content. Labels already on the resource win:
        /// a supplied key is added only when absent. For example, existing {app: x} merged with
        /// {app: y, tier: z} gives {app: x, tier: z}.
        /// </summary>
        static IDictionary<object,object> SetLabels(IDictionary<object,object> resource, IDictionary<string,string> labels = null) {

            if (!resource.Keys.Contains(Metadata))
            {
                resource.Add(Metadata, new Dictionary<object, object>());
            }
                
            if (!(resource[Metadata] is IDictionary<object, object>))
            {
                resource[Metadata] = new Dictionary<object, object>();
            }

            var metaData = (IDictionary<object, object>) resource[Metadata];
            
            if (!metaData.Keys.Contains(Labels))
            {
                metaData.Add(Labels, new Dictionary<object, object>());
            }

            // The check is against the concrete Dictionary type, so a labels value of any other
            // IDictionary implementation is also replaced with an empty Dictionary.
            if (!(metaData[Labels] is Dictionary<object, object>))
            {
                metaData[Labels] = new Dictionary<object, object>();
            }

            var resourceLabels = (IDictionary<object, object>)metaData[Labels];
            if (labels != null)
            {
                labels.ForEach(entry => {
                    if (!resourceLabels.ContainsKey(entry.Key))
                    {
                        resourceLabels.Add(entry.Key, entry.Value);
                    }
                });
            }
            
            return resource;
        }
    }
    
}
