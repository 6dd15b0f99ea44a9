/*
 * Describes one container volume mount. In JSON the generic names key, value, option and option2
 * map onto name, mount path, sub-path and read-only, while YAML uses the property names. The
 * YamlIgnore flags require a name, a mount path with no colon, and a ReadOnly value that passes
 * IsEmptyVariableOrBool.
 */
using Newtonsoft.Json;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class VolumeMount
{
    private string name;
    private string readOnly;
    private string mountPropagation;
    private string subPath;
    private string mountPath;

    [JsonProperty(PropertyName = "key")]
    public string Name { get => name.GetTrimmedOrNullField(); set => name = value; }
    [YamlIgnore]
    public bool NameValid => Name != null;

    [JsonProperty(PropertyName = "value")]
    public string MountPath { get => mountPath.GetTrimmedOrNullField(); set => mountPath = value; }

    [YamlIgnore]
    public bool MountPathValid => MountPath != null && !MountPath.Contains(":");

    [JsonProperty(PropertyName = "option")]
    public string SubPath { get => subPath.GetTrimmedOrNullField(); set => subPath = value; }

    /// <summary>
    /// Written unquoted so YAML reads true or false as a boolean.
    /// </summary>
    [JsonProperty(PropertyName = "option2")]
    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string ReadOnly { get => readOnly.GetTrimmedOrNullField(); set => readOnly = value; }

    [YamlIgnore]
    public bool ReadOnlyValid => ReadOnly.IsEmptyVariableOrBool();

    /// <summary>
    /// Goes through GetTrimmedField, unlike the other fields here, which use GetTrimmedOrNullField.
    /// </summary>
    public string MountPropagation { get => mountPropagation.GetTrimmedField(); set => mountPropagation = value; }
}
