/*
 * Describes a TCP probe target as a host and a port, with the port written unquoted in YAML.
 */
using Octostache;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class TCPSocketAction : IHasValue
{
    private string host;
    private string port;

    public string Host { get => host.GetTrimmedField(); set => host = value; }

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string Port { get => port.GetTrimmedOrNullField(); set => port = value; }

    /// <summary>
    /// A missing port is invalid. A port that fails IsEmptyVariableOrNumber is accepted as it is,
    /// while one that passes must also pass the overload bounded to 1 through 65535.
    /// </summary>
    [YamlIgnore]
    public bool PortValid => Port != null && (!Port.IsEmptyVariableOrNumber() || Port.IsEmptyVariableOrNumber(1, 65535));

    public bool HasValues()
    {
        return Host != null || Port != null;
    }
}
