/*
 * One port entry of a Service spec, stored raw and read back trimmed, with blank values read as
 * null. Each Valid flag checks one field and is hidden from YAML. Port numbers are written as
 * plain YAML scalars.
 */
using Octopus.Kubernetes.Util;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Service;

internal class ServicePort
{
    private string? port;
    private string? nodePort;
    private string? targetPort;
    private string? name;
    private string? protocol;

    public string? Name
    {
        get => name.GetTrimmedOrNullField();
        set => name = value;
    }

    [YamlIgnore]
    public bool NameValid => Name == null || Name.IsVariableOrRegex(ResourceValidation.NameRegex);

    /// <summary>
    /// Plain scalar style writes "80" unquoted, so YAML readers see a number rather than a string.
    /// </summary>
    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string? Port
    {
        get => port.GetTrimmedOrNullField();
        set => port = value;
    }

    [YamlIgnore]
    public bool PortValid => Port != null && Port.IsEmptyVariableOrNumber(1, 65535);

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string? TargetPort
    {
        get => targetPort.GetTrimmedOrNullField();
        set => targetPort = value;
    }

    [YamlIgnore]
    public bool TargetPortValid => TargetPort.IsEmptyVariableNameOrNumber(1, 65535);

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string? NodePort
    {
        get => nodePort.GetTrimmedOrNullField();
        set => nodePort = value;
    }

    [YamlIgnore]
    public bool NodePortValid => NodePort.IsEmptyVariableOrNumber(1, 65535);

    public string? Protocol
    {
        get => protocol.GetTrimmedOrNullField();
        set => protocol = value;
    }
}
