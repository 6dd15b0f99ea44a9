/*
 * Builds a Kubernetes Service manifest from text inputs, parsing annotations and ports from JSON
 * array strings. Getters on Metadata and the spec normalise empty parts to null. BuildService then
 * returns null instead of a Service when HasValues finds nothing worth emitting.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;

namespace Octopus.Kubernetes.Resources.Service;

internal class Service : IHasValue
{
    private ObjectMeta? metadata;

    public string ApiVersion { get; set; } = "v1";
    public string Kind => "Service";

    public ObjectMeta? Metadata
    {
        // Metadata whose own HasValues is false reads as null, and that also affects HasValues
        // below.
        get => metadata?.HasValues() ?? false ? metadata : null;
        set => metadata = value;
    }

    public ServiceSpec? Spec { get; set; }

    /// <summary>
    /// Text that is not a JSON array becomes "[]": "" annotations give an empty dictionary, and ""
    /// ports give an empty list that the spec's Ports getter reports as null. Duplicate annotation
    /// keys make ToDictionary throw.
    /// </summary>
    public static Service? BuildService(string serviceName, string? serviceAnnotations, string ports, string? type, string? clusterIp, string? loadBalancerIp,
        StringDictionary? labels = null, IDictionary<string, string>? selector = null) =>
        new Service
            {
                Metadata = new ObjectMeta
                {
                    Name = serviceName,
                    Labels = labels,
                    Annotations = JsonConvert.DeserializeObject<IEnumerable<KeyValueOption>>(serviceAnnotations.GetJsonArray())!
                                             .ToDictionary(k => k.Key, v => v.Value)
                                             .Map(dict => new StringDictionary(dict))
                },
                Spec = new ServiceSpec
                {
                    Selector = selector,
                    Ports = JsonConvert.DeserializeObject<List<ServicePort>>(ports.GetJsonArray()),
                    Type = type,
                    ClusterIP = clusterIp,
                    LoadBalancerIP = loadBalancerIp
                }
            }
            .Map(s => s.HasValues() ? s : null);

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so LoadBalancerIP counts only when Type is exactly
    /// "LoadBalancer" (case-sensitive, after trimming).
    /// </summary>
    public bool HasValues() => Metadata != null || Spec?.Ports != null || Spec?.ClusterIP != null || Spec?.Type == "LoadBalancer" && Spec?.LoadBalancerIP != null;
}
