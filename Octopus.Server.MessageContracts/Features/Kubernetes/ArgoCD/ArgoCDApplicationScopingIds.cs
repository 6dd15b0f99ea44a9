using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

/// <summary>A project, environment and tenant that an Argo CD application is scoped to.</summary>
public record ArgoCDApplicationScopingIds(ProjectId? ProjectId, DeploymentEnvironmentId? EnvironmentId, TenantId? TenantId);
