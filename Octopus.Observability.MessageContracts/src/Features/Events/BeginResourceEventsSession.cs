/*
 * Message contracts for reading Kubernetes events for a resource, either in a session or with one
 * direct Argo CD lookup. BeginResourceEventsSessionResponse returns the ResourceEventsSessionId.
 * GetResourceEventsRequest sends that id with its space, and GetResourceEventsResponse returns the
 * events, a completion flag and an optional monitor error. GetArgoCDResourceEventsRequest names
 * the resource instead and is answered with the same GetResourceEventsResponse type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.TinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Events;

[MessageContract]
public class BeginResourceEventsSessionResponse
{
    public BeginResourceEventsSessionResponse(ResourceEventsSessionId sessionId)
    {
        SessionId = sessionId;
    }

    protected BeginResourceEventsSessionResponse()
    {
    }

    [Required]
    public ResourceEventsSessionId SessionId { get; private set; }
}

[MessageContract]
public class GetArgoCDResourceEventsRequest(
    SpaceId spaceId,
    ProjectId projectId,
    DeploymentEnvironmentId environmentId,
    ResourceSourceId sourceId,
    string desiredOrKubernetesMonitoredResourceId)
    : IRequest<GetArgoCDResourceEventsRequest, GetResourceEventsResponse>, IRequestMessageContract, ISpaceScoped
{
    /// <summary>
    /// Leaves every reference property null, and null! only silences nullable warnings, so the
    /// required values must be set before the request is used.
    /// </summary>
    protected GetArgoCDResourceEventsRequest() : this(
        null!,
        null!,
        null!,
        null!,
        null!)
    {
    }

    [Required]
    public SpaceId SpaceId { get; private set; } = spaceId;

    [Required]
    public ProjectId ProjectId { get; private set; } = projectId;

    [Required]
    public DeploymentEnvironmentId EnvironmentId { get; private set; } = environmentId;

    /// <summary>
    /// Set with an initializer after construction; stays null when there is no tenant.
    /// </summary>
    [Optional]
    public TenantId? TenantId { get; set; }

    [Required]
    public ResourceSourceId SourceId { get; private set; } = sourceId;

    [Required]
    public string DesiredOrKubernetesMonitoredResourceId { get; private set; } = desiredOrKubernetesMonitoredResourceId;
}

[MessageContract]
public class GetResourceEventsRequest : IRequest<GetResourceEventsRequest, GetResourceEventsResponse>, IRequestMessageContract, ISpaceScoped
{
    public GetResourceEventsRequest(SpaceId spaceId, ResourceEventsSessionId sessionId)
    {
        SessionId = sessionId;
        SpaceId = spaceId;
    }

    protected GetResourceEventsRequest()
    {
    }

    [Required]
    public SpaceId SpaceId { get; private set; }

    [Required]
    public ResourceEventsSessionId SessionId { get; private set; }
}

[MessageContract]
public class GetResourceEventsResponse
{
    /// <summary>
    /// Both values are fixed here, and Error is the only property that can be set afterwards.
    /// </summary>
    public GetResourceEventsResponse(ICollection<KubernetesEventResource> events, bool isSessionCompleted)
    {
        Events = events;
        IsSessionCompleted = isSessionCompleted;
    }

    protected GetResourceEventsResponse()
    {
    }

    [Required]
    public ICollection<KubernetesEventResource> Events { get; private set; }

    [Required]
    public bool IsSessionCompleted { get; private set; }

    /// <summary>
    /// Null unless a monitor error is reported along with the events.
    /// </summary>
    [Optional]
    public MonitorErrorResource? Error { get; set; }
}

public class ResourceEventsSessionId : GuidTinyType
{
    public ResourceEventsSessionId(Guid value) : base(value)
    {
    }

    /// <summary>
    /// Parses the string Value of a generic SessionId as a Guid. A non-guid value such as "abc"
    /// makes TryParse fail and throws ArgumentException rather than building an id.
    /// </summary>
    public static ResourceEventsSessionId FromSessionId(SessionId sessionId)
    {
        if (!Guid.TryParse(sessionId.Value, out var guid))
        {
            throw new ArgumentException("Failed to create ResourceEventsSessionId, value is not a guid");
        }

        return new ResourceEventsSessionId(guid);
    }
}
