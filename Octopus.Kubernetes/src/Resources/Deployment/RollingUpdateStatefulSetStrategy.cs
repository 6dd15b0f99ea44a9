/*
 * Holds the partition of a stateful set's rolling update as text written unquoted in YAML, with a
 * YamlIgnore flag checking it through IsEmptyVariableOrNumber; StatefulSetUpdateStrategy hides
 * this object when the partition reads as null.
 */
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

public class RollingUpdateStatefulSetStrategy : IHasValue
{
    private string partition;

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string Partition
    {
        get => partition.GetTrimmedOrNullField();
        set => partition = value;
    }

    [YamlIgnore]
    public bool PartitionValid => Partition.IsEmptyVariableOrNumber();

    public bool HasValues()
    {
        return Partition != null;
    }
}
