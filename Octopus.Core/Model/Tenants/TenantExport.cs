using System.Collections.Generic;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Model.Tenants;

/// <summary>The export model of a tenant: the environments of each project it is connected to.</summary>
public class TenantExport
{
    public IDictionary<ProjectId, ReferenceCollection<DeploymentEnvironmentId>> ProjectEnvironments { get; set; } = new Dictionary<ProjectId, ReferenceCollection<DeploymentEnvironmentId>>();
}
