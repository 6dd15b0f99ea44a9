/*
 * Carries the two rolling-update limits of a deployment as text, each read through
 * GetTrimmedOrNullField and written as a plain YAML scalar so numbers and percentages stay
 * unquoted. HasValues is true when either limit is set.
 */
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class RollingUpdateDeployment : IHasValue
{
    private string maxUnavailable;
    private string maxSurge;

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string MaxUnavailable
    {
        get => maxUnavailable.GetTrimmedOrNullField();
        set => maxUnavailable = value;
    }

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string MaxSurge
    {
        get => maxSurge.GetTrimmedOrNullField();
        set => maxSurge = value;
    }

    public bool HasValues()
    {
        return MaxUnavailable != null || MaxSurge != null;
    }
}
