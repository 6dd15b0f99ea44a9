using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>A source of an Argo CD application, with the project, environment and tenant it is scoped to (if any).</summary>
public class ArgoCDApplicationSource(ProjectId? projectId, DeploymentEnvironmentId? environmentId, TenantId? tenantId)
{
    public ProjectId? ProjectId { get; } = projectId;
    public DeploymentEnvironmentId? EnvironmentId { get; } = environmentId;
    public TenantId? TenantId { get; } = tenantId;
    public string Name { get; set; } = "";
    public string RepositoryUrl { get; set; } = "";
    public SourceType? SourceType { get; set; }
    /// <summary>The revision Argo CD last synced from the source, if any.</summary>
    public string? SyncRevision { get; set; }
}
