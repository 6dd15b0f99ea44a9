using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Itsm;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Core.Model.Projects
{
    public class Deployment : IExecution, IId<DeploymentId>
    {
        public Deployment(DeploymentId id, string name, ProjectId projectId, ReleaseId releaseId, DeploymentEnvironmentId environmentId, string taskId)
        {
            Id = id;
            Name = name;
            ProjectId = projectId;
            ReleaseId = releaseId;
            EnvironmentId = environmentId;
            TaskId = taskId;
        }

        public DeploymentId Id { get; }
        public string Name { get; }
        public ProjectId ProjectId { get; }
        public ReleaseId ReleaseId { get; }
        public DeploymentEnvironmentId EnvironmentId { get; }
        public string TaskId { get; }
        public string? ManifestVariableSetId { get; set; }
        public string? DeployedBy { get; set; }
        public string? DeployedById { get; set; }
        public IReadOnlyList<ChangeRequestSettings>? ChangeRequestSettings { get; set; }
        public string DeploymentProcessId { get; set; } = string.Empty;
        public TenantId? TenantId { get; set; }
        public ReferenceCollection DeployedToMachineIds { get; init; } = new();
    }
}
