/*
 * Records one run of a runbook snapshot as an execution: the project, environment and optional
 * tenant it ran for, the server task that carried it out, who started it, its variable manifest,
 * its change request settings and the frozen process it used. Name and RunbookName are fixed at
 * construction, while the other members can be set afterwards. RunbookId and
 * FrozenRunbookProcessId start as empty strings rather than null.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Itsm;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Projects
{
    public class RunbookRun : IExecution<string>, IId
    {
        public RunbookRun(string id, string name, string runbookName, string runbookSnapshotId, ProjectId projectId, DeploymentEnvironmentId environmentId, string taskId)
        {
            Id = id;
            Name = name;
            RunbookName = runbookName;
            RunbookSnapshotId = runbookSnapshotId;
            ProjectId = projectId;
            EnvironmentId = environmentId;
            TaskId = taskId;
        }

        public string Id { get; private set; }
        public string Name { get; }
        /// <summary>
        /// The constructor does not set Created, so it keeps its default value until assigned.
        /// </summary>
        public DateTimeOffset Created { get; set; }
        public string? RunbookName { get; }
        public string RunbookId { get; set; } = string.Empty;
        public string RunbookSnapshotId { get; set; }
        public ProjectId ProjectId { get; set; }
        public DeploymentEnvironmentId EnvironmentId { get; set; }
        public string TaskId { get; set; }
        public string? ManifestVariableSetId { get; set; }
        public string? DeployedBy { get; set; }
        public string? DeployedById { get; set; }
        public IReadOnlyList<ChangeRequestSettings>? ChangeRequestSettings { get; set; }
        public string FrozenRunbookProcessId { get; set; } = string.Empty;
        public TenantId? TenantId { get; set; }
    }
}
