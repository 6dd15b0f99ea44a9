/*
 * Models a container security context as text flags plus nested SELinux and capability blocks,
 * each flag written unquoted so YAML reads booleans and numbers. YamlIgnore flags check the
 * booleans with IsEmptyVariableOrBool and the user and group IDs with IsEmptyVariableOrNumber.
 * Getters hide nested blocks that have no values, and they hide AllowPrivilegeEscalation when
 * Privileged is true. HasValues reads through those same getters to decide whether the context is
 * emitted at all.
 */
using System;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class SecurityContext : IHasValue
{
    private string allowPrivilegeEscalation;
    private string privileged;
    private string readOnlyRootFilesystem;
    private string runAsGroup;
    private string runAsNonRoot;
    private string runAsUser;
    private SELinuxOptions seLinuxOptions;
    private Capabilities capabilities;

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string AllowPrivilegeEscalation
    {
        // When Privileged reads as "true" in any casing, this reports null whatever is stored, so
        // the two flags are never emitted together; clearing Privileged brings the stored value
        // back.
        get => "True".Equals(Privileged, StringComparison.OrdinalIgnoreCase) ? null : allowPrivilegeEscalation.GetTrimmedOrNullField();
        set => allowPrivilegeEscalation = value;
    }

    [YamlIgnore]
    public bool AllowPrivilegeEscalationValid => AllowPrivilegeEscalation.IsEmptyVariableOrBool();

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string Privileged
    {
        get => privileged.GetTrimmedOrNullField();
        set => privileged = value;
    }

    [YamlIgnore]
    public bool PrivilegedValid => Privileged.IsEmptyVariableOrBool();

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string ReadOnlyRootFilesystem
    {
        get => readOnlyRootFilesystem.GetTrimmedOrNullField();
        set => readOnlyRootFilesystem = value;
    }

    [YamlIgnore]
    public bool ReadOnlyRootFilesystemValid => ReadOnlyRootFilesystem.IsEmptyVariableOrBool();

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string RunAsGroup
    {
        get => runAsGroup.GetTrimmedOrNullField();
        set => runAsGroup = value;
    }

    [YamlIgnore]
    public bool RunAsGroupValid => RunAsGroup.IsEmptyVariableOrNumber();

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string RunAsNonRoot
    {
        get => runAsNonRoot.GetTrimmedOrNullField();
        set => runAsNonRoot = value;
    }

    [YamlIgnore]
    public bool RunAsNonRootValid => RunAsNonRoot.IsEmptyVariableOrBool();

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string RunAsUser
    {
        get => runAsUser.GetTrimmedOrNullField();
        set => runAsUser = value;
    }

    [YamlIgnore]
    public bool RunAsUserValid => RunAsUser.IsEmptyVariableOrNumber();

    public SELinuxOptions SeLinuxOptions
    {
        // The ?? binds before ?:, so the stored block is returned only when it is non-null and has
        // values; otherwise the getter gives null, which keeps an empty block out of the output.
        get => seLinuxOptions?.HasValues() ?? false ? seLinuxOptions : null;
        set => seLinuxOptions = value;
    }

    public Capabilities Capabilities
    {
        get => capabilities?.HasValues() ?? false ? capabilities : null;
        set => capabilities = value;
    }

    /// <summary>
    /// The context counts as empty only when every one of these holds: AllowPrivilegeEscalation,
    /// Privileged and RunAsNonRoot all say false, no user or group is set, and no nested block has
    /// values. A null flag is not "False", so a context where a flag is unset still counts as
    /// having values. ReadOnlyRootFilesystem must also be unset or say false.
    /// </summary>
    public bool HasValues()
    {
        // Example: with Privileged "True", AllowPrivilegeEscalation reads as null, so its "False"
        // test fails and the context counts as having values. Likewise, RunAsUser "0" is not blank
        // and alone keeps the context.
        return !(
            "False".Equals(AllowPrivilegeEscalation, StringComparison.OrdinalIgnoreCase)
            && "False".Equals(Privileged, StringComparison.OrdinalIgnoreCase)
            && "False".Equals(RunAsNonRoot, StringComparison.OrdinalIgnoreCase)
            && (string.IsNullOrWhiteSpace(ReadOnlyRootFilesystem) || "False".Equals(ReadOnlyRootFilesystem, StringComparison.OrdinalIgnoreCase))
            && string.IsNullOrWhiteSpace(RunAsUser)
            && string.IsNullOrWhiteSpace(RunAsGroup)
            && !(SeLinuxOptions?.HasValues() ?? false)
            && !(Capabilities?.HasValues() ?? false)
        );
    }
}
