/*
 * Carries the single rolling-update limit of a daemon set, written as a plain YAML scalar so a
 * count or percentage is not quoted, and reports whether that limit is set.
 */
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class RollingUpdateDaemonSet : IHasValue
{
    private string maxUnavailable;

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string MaxUnavailable
    {
        get => maxUnavailable.GetTrimmedOrNullField();
        set => maxUnavailable = value;
    }

    public bool HasValues()
    {
        return MaxUnavailable != null;
    }
}
