/*
 * Pairs the update strategy type with an optional rolling-update block. The block reads as null
 * when its partition is unset, and HasValues is true when either part remains. TypeValid checks
 * the type against "RollingUpdate" and "OnDelete" through the case-insensitive helper, and a
 * missing block counts as valid.
 */
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class StatefulSetUpdateStrategy : IHasValue
{
    private string type;
    private RollingUpdateStatefulSetStrategy rollingUpdate;

    public string Type
    {
        get => type.GetTrimmedOrNullField();
        set => type = value;
    }

    [YamlIgnore]
    public bool TypeValid => Type.IsEmptyOrVariableOrCaseInsensitiveFixedValue("RollingUpdate", "OnDelete");

    public RollingUpdateStatefulSetStrategy RollingUpdate
    {
        get => rollingUpdate?.HasValues() ?? false ? rollingUpdate : null;
        set => rollingUpdate = value;
    }

    [YamlIgnore]
    public bool RollingUpdateValid => RollingUpdate?.PartitionValid ?? true;

    public bool HasValues()
    {
        return Type != null || RollingUpdate != null;
    }
}
