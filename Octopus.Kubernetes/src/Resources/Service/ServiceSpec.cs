/*
 * Kubernetes Service spec whose getters normalise raw input on every read. Type is trimmed, the
 * selector is cleaned of blank keys, and ports lose null entries. When Type is ClusterIP in any
 * letter case, the node port is cleared on each port.
 */
using Octopus.CoreUtilities.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Kubernetes.Resources.Service;
internal class ServiceSpec
{
    private string? type;
    private string? loadBalancerIp;
    private string? clusterIp;
    private IDictionary<string, string>? selector;
    private IEnumerable<ServicePort>? ports;

    public string? Type
    {
        // Trims but keeps "", unlike the null-on-blank getters below.
        get => type.GetTrimmedField();
        set => type = value;
    }

    public IDictionary<string, string>? Selector
    {
        // Drops blank keys and gives null if none remain, then trims keys and turns null values
        // into "". Keys such as "app" and " app" collide after trimming and make ToDictionary
        // throw.
        get => selector.NullDictionaryWithWhitespace().TrimDictionaryKeys().EmptyNullDictionaryValues();
        set => selector = value;
    }

    [YamlDotNet.Serialization.YamlIgnore]
    public bool SelectorValid => Selector?.All(l => l.IsValidLabel()) ?? true;

    public string? LoadBalancerIP
    {
        get => loadBalancerIp.GetTrimmedOrNullField();
        set => loadBalancerIp = value;
    }

    public string? ClusterIP
    {
        get => clusterIp.GetTrimmedOrNullField();
        set => clusterIp = value;
    }

    public IEnumerable<ServicePort>? Ports
    {
        // Select is lazy, so FixNodePort runs each time the result is enumerated and changes the
        // stored ServicePort objects themselves.
        get => ports.NullCollectionWithNull()?.Select(FixNodePort);
        set => ports = value;
    }

    /// <summary>
    /// Type "ClusterIP" lowercases to "clusterip", so NodePort is set to null; a null Type keeps
    /// it.
    /// </summary>
    private ServicePort FixNodePort(ServicePort port) => port.Tee(p => p.NodePort = Type?.ToLowerInvariant() != "clusterip" ? p.NodePort : null);
}
