using Octopus.Data.Model;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.Model.Kubernetes;

/// <summary>The sensitive values an execution sent to Kubernetes, kept so that what the cluster reports can be masked.</summary>
public abstract class KubernetesExecutionSensitiveValues(KubernetesExecutionSensitiveValuesId id, SensitiveStringArray sensitiveValues) : IId<KubernetesExecutionSensitiveValuesId>
{
    public KubernetesExecutionSensitiveValuesId Id { get; } = id;
    public SensitiveStringArray SensitiveValues { get; } = sensitiveValues;
}
