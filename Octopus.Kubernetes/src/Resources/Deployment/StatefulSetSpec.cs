/*
 * Holds the stateful-set part of a spec on top of CommonBaseSpec. Service type and managed service
 * name are YamlIgnore inputs that decide what ServiceName emits. The nested update strategy and
 * the claim templates read as null when empty, so both HasValues and the YAML skip them.
 */
using Octopus.Kubernetes.Util;
using System;
using System.Collections.Generic;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class StatefulSetSpec : CommonBaseSpec, IHasValue
{
    string replicas;
    string podManagementPolicy;
    string serviceName;
    string managedServiceName;
    string serviceType;
    StatefulSetUpdateStrategy updateStrategy;
    IEnumerable<PersistentVolumeClaim> volumeClaimTemplates;

    [YamlMember(ScalarStyle = ScalarStyle.Plain)]
    public string Replicas
    {
        get => replicas.GetTrimmedOrNullField();
        set => replicas = value;
    }

    [YamlIgnore]
    public bool ReplicasValid => Replicas.IsEmptyVariableOrNumber();

    public string PodManagementPolicy
    {
        get => podManagementPolicy.GetTrimmedOrNullField();
        set => podManagementPolicy = value;
    }

    [YamlIgnore]
    public bool PodManagementPolicyValid => PodManagementPolicy.IsEmptyOrVariableOrCaseInsensitiveFixedValue("OrderedReady", "Parallel");

    public string ServiceName
    {
        get
        {
            // A blank or "None" service type suppresses the name, "Managed" swaps in
            // ManagedServiceName, and any other type emits the stored name. For example, type
            // "managed" with ManagedServiceName "web" yields "web" whatever serviceName holds.
            if (string.IsNullOrEmpty(ServiceType) || ServiceType.Equals("None", StringComparison.OrdinalIgnoreCase))
                return null;

            if (ServiceType.Equals("Managed", StringComparison.OrdinalIgnoreCase))
                return ManagedServiceName;

            return serviceName.GetTrimmedOrNullField();
        }
        set => serviceName = value;
    }

    /// <summary>
    /// Only an "External" service type requires a name that is a variable or matches
    /// ResourceValidation.NameRegex; every other type passes.
    /// </summary>
    [YamlIgnore]
    public bool ServiceNameValid => !ServiceType.Equals("External", StringComparison.OrdinalIgnoreCase) || ServiceName.IsVariableOrRegex(ResourceValidation.NameRegex); // optional

    [YamlIgnore]
    public string ServiceType { get => serviceType.GetTrimmedOrEmptyField(); set => serviceType = value; }

    [YamlIgnore]
    public bool ServiceTypeValid => ServiceType.IsEmptyOrVariableOrCaseInsensitiveFixedValue("Managed", "External");

    [YamlIgnore]
    public string ManagedServiceName { get => managedServiceName.GetTrimmedOrEmptyField(); set => managedServiceName = value; }

    public StatefulSetUpdateStrategy UpdateStrategy
    {
        get => updateStrategy?.HasValues() ?? false ? updateStrategy : null;
        set => updateStrategy = value;
    }

    /// <summary>
    /// A missing strategy counts as valid on both checks.
    /// </summary>
    [YamlIgnore]
    public bool UpdateStrategyValid => (UpdateStrategy?.TypeValid ?? true) && (UpdateStrategy?.RollingUpdateValid ?? true);

    public IEnumerable<PersistentVolumeClaim> VolumeClaimTemplates
    {
        get => volumeClaimTemplates.NullCollectionWithNoValues();
        set => volumeClaimTemplates = value;
    }

    public bool HasValues()
    {
        // Reads through the getters, so ServiceName counts only as the service-type rule above
        // allows.
        return Replicas != null || PodManagementPolicy != null || ServiceName != null || UpdateStrategy != null || VolumeClaimTemplates != null;
    }
}
