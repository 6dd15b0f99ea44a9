/*
 * A deployment record: which release of which project went to which environment, for which tenant
 * if any, with its task, who started it and which machines it reached. The first constructor
 * derives the ids from the project, release, environment and tenant objects and leaves the name
 * and task id empty. The second takes the ids directly and sets no channel.
 */
using System;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Environments;
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Itsm;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Core.Model.Projects
{
    /// <summary>
    /// Every property except Id has a public setter, so callers fill in the rest after
    /// construction.
    /// </summary>
    public class Deployment : IExecution<DeploymentId>, INamed
    {
        public Deployment(DeploymentId id, Project project, Release release, StaticDeploymentEnvironment environment, Tenant? tenant)
            : this(id, string.Empty, project.Id.ToProjectId(), release.Id, environment.Id.ToDeploymentEnvironmentId(), string.Empty)
        {
            // Taken from the release, because the other constructor has no channel parameter;
            // without this, ChannelId stays null despite its non-nullable type.
            ChannelId = release.ChannelId;
            // Stays null when tenant is null.
            TenantId = tenant?.Id.ToTenantId();
        }

        public Deployment(DeploymentId id, string name, ProjectId projectId, ReleaseId releaseId, DeploymentEnvironmentId environmentId, string taskId)
        {
            Id = id;
            Name = name;
            ProjectId = projectId;
            ReleaseId = releaseId;
            EnvironmentId = environmentId;
            TaskId = taskId;
        }

        public DeploymentId Id { get; private set; }
        public string Name { get; set; }
        /// <summary>
        /// Neither constructor sets it, so it stays the default space unless assigned.
        /// </summary>
        public SpaceId SpaceId { get; set; } = DefaultIdentifiers.DefaultSpaceId;
        public DateTimeOffset Created { get; set; }
        public ProjectId ProjectId { get; set; }
        public ReleaseId ReleaseId { get; set; }
        public ChannelId ChannelId { get; set; } = null!;
        public DeploymentEnvironmentId EnvironmentId { get; set; }
        public string TaskId { get; set; }
        public string? ManifestVariableSetId { get; set; }
        public string? DeployedBy { get; set; }
        public string? DeployedById { get; set; }
        public IReadOnlyList<ChangeRequestSettings>? ChangeRequestSettings { get; set; }
        /// <summary>
        /// Empty string until assigned.
        /// </summary>
        public string DeploymentProcessId { get; set; } = string.Empty;
        public TenantId? TenantId { get; set; }
        /// <summary>
        /// Starts as an empty collection.
        /// </summary>
        public ReferenceCollection DeployedToMachineIds { get; set; } = new();
    }
}
