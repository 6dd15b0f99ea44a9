/*
 * Builds one behavioural telemetry event named "Kubernetes Live Status Usage", whose properties
 * are all strings. The constructor passes the event time to the base class and then sets every
 * property in a single chain. Project, environment and tenant ids go through the anonymizing
 * setter; all other values are set as they are.
 */
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Events;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Observability.Features.Telemetry;

/// <summary>
/// The live status usage of one application instance on one deployment target, as the usage collector
/// posts it. The project, environment and tenant ids are anonymized; what is missing is sent empty.
/// </summary>
public class KubernetesLiveStatusUsageAnalyticsEvent : BehaviouralAnalyticsEvent
{
    /// <summary>
    /// Every nullable argument becomes an empty string when null, so each property key is always
    /// present on the event. Non-nullable strings such as releaseId and deploymentHealth are passed
    /// through unchanged.
    /// </summary>
    public KubernetesLiveStatusUsageAnalyticsEvent(DateTimeOffset eventTime,
        ProjectId projectId,
        DeploymentEnvironmentId environmentId,
        TenantId? tenantId,
        DeploymentId deploymentId,
        string releaseId,
        DeploymentTargetType? machineType,
        MachineId? machineId,
        string? clusterId,
        string? agentId,
        string deploymentMachineType,
        string? agentVersion,
        bool? agentFeatureToggles,
        string? monitorStatus,
        string deploymentHealth,
        int resourceRelationshipCount,
        int appliedResourceCount)
        : base("Kubernetes Live Status Usage", eventTime)
    {
        // Each setter returns something the next call chains on, so the order here is the order of
        // the calls. Example: a null tenantId sends an empty string to the anonymizing setter.
        // agentFeatureToggles true becomes "True" under "Kubernetes Monitor Enabled", and null
        // becomes "". The two counts are turned into text with int.ToString, so 3 becomes "3".
        SetAnonymizedEventProperty("Project Id", projectId.Value)
            .SetAnonymizedEventProperty("Environment Id", environmentId.Value)
            .SetAnonymizedEventProperty("Tenant Id", tenantId?.Value ?? string.Empty)
            .SetEventProperty("Deployment Id", deploymentId.Value)
            .SetEventProperty("Release Id", releaseId)
            .SetEventProperty("Machine Type", machineType?.Id ?? string.Empty)
            .SetEventProperty("Machine Id", machineId?.Value ?? string.Empty)
            .SetEventProperty("Cluster Id", clusterId ?? string.Empty)
            .SetEventProperty("Agent Id", agentId ?? string.Empty)
            .SetEventProperty("Deployment Machine Type", deploymentMachineType)
            .SetEventProperty("Agent Version", agentVersion ?? string.Empty)
            .SetEventProperty("Kubernetes Monitor Enabled", agentFeatureToggles?.ToString() ?? string.Empty)
            .SetEventProperty("Kubernetes Monitor Status", monitorStatus ?? string.Empty)
            .SetEventProperty("Deployment Health", deploymentHealth)
            .SetEventProperty("Resource Relationship Count", resourceRelationshipCount.ToString())
            .SetEventProperty("Applied Resource Count", appliedResourceCount.ToString());
    }
}
