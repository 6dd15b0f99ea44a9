/*
 * Describes a file that a server task produced, with the task, space, project, environment and
 * tenant it belongs to.
 */
using System;
using Octopus.Core.Model.Artifacts;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.ServerTasks;

/// <summary>A file attached to a server task; its content is kept in the attachment store.</summary>
public class Artifact(string id, SpaceId? spaceId, ServerTaskId serverTaskId, string filename, string logCorrelationId, DateTimeOffset created) : IId
{
    public string Id { get; private set; } = id;
    public SpaceId? SpaceId { get; } = spaceId;
    /// <summary>
    /// Only the string value of the task id is stored, and the public setter lets it be changed
    /// after construction.
    /// </summary>
    public string ServerTaskId { get; set; } = serverTaskId.Value;
    public string Filename { get; } = filename;
    public string LogCorrelationId { get; } = logCorrelationId;
    public DateTimeOffset Created { get; } = created;
    public ProjectId? ProjectId { get; set; }
    public DeploymentEnvironmentId? EnvironmentId { get; set; }
    public TenantId? TenantId { get; set; }
    /// <summary>
    /// Built once from the id given to the constructor, so it does not follow later changes to Id
    /// unless it is set as well.
    /// </summary>
    public AttachmentKey ContentAttachmentKey { get; set; } = new(id);
}
