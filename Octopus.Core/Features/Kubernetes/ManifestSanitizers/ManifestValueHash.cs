using System;
using System.Security.Cryptography;
using System.Text;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Features.Kubernetes.ManifestSanitizers;

public static class ManifestValueHash
{
    /// <summary>One salt for each project, environment and tenant, the same each time it is asked for.</summary>
    public static HashSalt GenerateSalt(ProjectId projectId, DeploymentEnvironmentId environmentId, TenantId? tenantId)
        => new(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{projectId.Value}/{environmentId.Value}/{tenantId?.Value}"))));
}
