/*
 * Holds one kernel parameter as a name and a value. In JSON the name travels under "key", and in
 * YAML the value is always double-quoted so it stays a string.
 */
using Newtonsoft.Json;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class Sysctl : IHasValue
{
    private string name;
    private string myValue;

    [JsonProperty(PropertyName = "key")]
    public string Name { get => name.GetTrimmedOrNullField(); set => name = value; }

    [YamlMember(ScalarStyle = ScalarStyle.DoubleQuoted)]
    public string Value { get => myValue.GetTrimmedOrNullField(); set => myValue = value; }

    public bool HasValues()
    {
        // Tests the raw fields rather than the trimmed getters.
        return !string.IsNullOrWhiteSpace(name) || !string.IsNullOrWhiteSpace(myValue);
    }
}
