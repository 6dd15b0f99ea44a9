/*
 * Holds the compute quantities of one resource block (CPU, memory, NVIDIA and AMD GPUs, ephemeral
 * storage and storage) for YAML output. Each value is stored as raw text and read back through
 * GetTrimmedOrNullField. Each has a YamlIgnore flag that checks it against
 * ResourceValidation.QuantityRegex, so the flags never reach the YAML. HasValues lets an owner
 * drop the whole block when all six quantities read as null.
 */
using Octopus.Kubernetes.Util;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class ResourceRequirementsDetails : IHasValue
{
    private string cpu;
    private string nvidiaGpu;
    private string amdGpu;
    private string memory;
    private string ephemeralStorage;
    private string storage;

    /// <summary>
    /// The alias is written exactly as given because naming conventions are turned off, so the
    /// serializer's convention cannot reshape the dotted, slashed key; the AMD and
    /// ephemeral-storage keys below work the same way.
    /// </summary>
    [YamlMember(Alias = "nvidia.com/gpu", ApplyNamingConventions = false)]
    public string NvidiaGpu
    {
        get => nvidiaGpu.GetTrimmedOrNullField();
        set => nvidiaGpu = value;
    }

    [YamlIgnore]
    public bool NvidiaGpuValid => NvidiaGpu.IsEmptyVariableOrRegex(ResourceValidation.QuantityRegex);

    [YamlMember(Alias = "amd.com/gpu", ApplyNamingConventions = false)]
    public string AmdGpu
    {
        get => amdGpu.GetTrimmedOrNullField();
        set => amdGpu = value;
    }

    [YamlIgnore]
    public bool AmdGpuValid => AmdGpu.IsEmptyVariableOrRegex(ResourceValidation.QuantityRegex);

    public string Cpu
    {
        get => cpu.GetTrimmedOrNullField();
        set => cpu = value;
    }

    [YamlIgnore]
    public bool CpuValid => Cpu.IsEmptyVariableOrRegex(ResourceValidation.QuantityRegex);

    public string Memory
    {
        get => memory.GetTrimmedOrNullField();
        set => memory = value;
    }

    [YamlIgnore]
    public bool MemoryValid => Memory.IsEmptyVariableOrRegex(ResourceValidation.QuantityRegex);

    [YamlMember(Alias = "ephemeral-storage", ApplyNamingConventions = false)]
    public string EphemeralStorage
    {
        get => ephemeralStorage.GetTrimmedOrNullField();
        set => ephemeralStorage = value;
    }

    [YamlIgnore]
    public bool EphemeralStorageValid => EphemeralStorage.IsEmptyVariableOrRegex(ResourceValidation.QuantityRegex);

    public string Storage
    {
        get => storage.GetTrimmedOrNullField();
        set => storage = value;
    }

    [YamlIgnore]
    public bool StorageValid => Storage.IsEmptyVariableOrRegex(ResourceValidation.QuantityRegex);

    public bool HasValues()
    {
        // True as soon as any one quantity is non-null; the validity flags take no part in this.
        return Cpu != null || Memory != null || EphemeralStorage != null || AmdGpu != null || NvidiaGpu != null || Storage != null;
    }
}
