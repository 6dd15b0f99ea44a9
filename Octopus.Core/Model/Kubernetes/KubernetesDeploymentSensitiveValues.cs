/*
 * Links the sensitive values sent to Kubernetes to one deployment, so the store extension can look
 * them up by deployment id.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Core.Model.Kubernetes;

/// <summary>The sensitive values of a deployment.</summary>
public class KubernetesDeploymentSensitiveValues(KubernetesExecutionSensitiveValuesId id, DeploymentId deploymentId, SensitiveStringArray sensitiveValues)
    : KubernetesExecutionSensitiveValues(id, sensitiveValues)
{
    /// <summary>
    /// The key the lookup matches on; a deployment is expected to have a single record.
    /// </summary>
    public DeploymentId DeploymentId { get; } = deploymentId;
}
