/*
 * Message contracts for reading container logs, either through a session or with one direct Argo
 * CD lookup. BeginContainerLogsSessionResponse returns a ContainerLogSessionId. The caller sends
 * that id with its space in GetContainerLogsRequest, and GetContainerLogsResponse returns the log
 * lines, whether the session has completed, and an optional monitor error.
 * GetArgoCDContainerLogsRequest instead names the resource, pod and container directly, and
 * GetArgoCDContainerLogsResponse returns the lines without a session. Each contract has a
 * protected parameterless constructor that leaves its required properties unset.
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
using KubernetesNamespace = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes.KubernetesNamespace;

namespace Octopus.Observability.MessageContracts.Features.ContainerLogs;

[MessageContract]
public class BeginContainerLogsSessionResponse
{
    public BeginContainerLogsSessionResponse(ContainerLogSessionId sessionId)
    {
        SessionId = sessionId;
    }

    protected BeginContainerLogsSessionResponse()
    {
    }

    [Required]
    public ContainerLogSessionId SessionId { get; private set; }
}

[MessageContract]
public class GetArgoCDContainerLogsRequest(
    SpaceId spaceId,
    ProjectId projectId,
    DeploymentEnvironmentId environmentId,
    ResourceSourceId sourceId,
    string desiredOrKubernetesMonitoredResourceId,
    KubernetesNamespace podNamespace,
    string podName,
    string containerName,
    bool showPreviousContainer) : IRequest<GetArgoCDContainerLogsRequest, GetArgoCDContainerLogsResponse>,
    IRequestMessageContract, ISpaceScoped
{
    /// <summary>
    /// Leaves every reference property null, and null! only silences nullable warnings, so whatever
    /// builds the request this way must set the [Required] values before use. ShowPreviousContainer
    /// is passed false by name.
    /// </summary>
    protected GetArgoCDContainerLogsRequest() : this(
        null!,
        null!,
        null!,
        null!,
        null!,
        null!,
        null!,
        null!,
        showPreviousContainer: false)
    {
    }

    [Required]
    public SpaceId SpaceId { get; private set; } = spaceId;

    [Required]
    public ProjectId ProjectId { get; private set; } = projectId;

    [Required]
    public DeploymentEnvironmentId EnvironmentId { get; private set; } = environmentId;

    /// <summary>
    /// Not a constructor parameter; it is set with an initializer after construction and stays null
    /// when the request has no tenant.
    /// </summary>
    [Optional]
    public TenantId? TenantId { get; set; }

    [Required]
    public ResourceSourceId SourceId { get; private set; } = sourceId;

    [Required]
    public string DesiredOrKubernetesMonitoredResourceId { get; private set; } = desiredOrKubernetesMonitoredResourceId;
    
    [Required]
    public string PodName { get; private set; } = podName;
    
    [Required]
    public string ContainerName { get; private set; } = containerName;
    
    /// <summary>
    /// Marked [Required] even though a bool always has a value; false is both its default and what
    /// the parameterless constructor passes.
    /// </summary>
    [Required]
    public bool ShowPreviousContainer { get; private set; } = showPreviousContainer;
    
    [Required]
    public KubernetesNamespace PodNamespace { get; private set; } = podNamespace;
}

[MessageContract]
public class GetArgoCDContainerLogsResponse
{
    public GetArgoCDContainerLogsResponse(ICollection<ContainerLogLineResource> logs)
    {
        Logs = logs;
    }

    protected GetArgoCDContainerLogsResponse()
    {
    }

    [Required]
    public ICollection<ContainerLogLineResource> Logs { get; private set; }
}

[MessageContract]
public class GetContainerLogsRequest : IRequest<GetContainerLogsRequest, GetContainerLogsResponse>, IRequestMessageContract, ISpaceScoped
{
    public GetContainerLogsRequest(SpaceId spaceId, ContainerLogSessionId sessionId)
    {
        SessionId = sessionId;
        SpaceId = spaceId;
    }

    protected GetContainerLogsRequest()
    {
    }

    [Required]
    public SpaceId SpaceId { get; private set; }

    [Required]
    public ContainerLogSessionId SessionId { get; private set; }
}

[MessageContract]
public class GetContainerLogsResponse
{
    public GetContainerLogsResponse(ICollection<ContainerLogLineResource> logs, bool isSessionCompleted)
    {
        Logs = logs;
        IsSessionCompleted = isSessionCompleted;
    }

    protected GetContainerLogsResponse()
    {
    }

    [Required]
    public ICollection<ContainerLogLineResource> Logs { get; private set; }

    [Required]
    public bool IsSessionCompleted { get; private set; }

    /// <summary>
    /// Set with an initializer after construction; null when no monitor error is reported with the
    /// lines.
    /// </summary>
    [Optional]
    public MonitorErrorResource? Error { get; set; }
}

public class ContainerLogSessionId : GuidTinyType
{
    public ContainerLogSessionId(Guid value) : base(value)
    {
    }

    /// <summary>
    /// Parses the string Value of a generic SessionId as a Guid. A hyphenated 36-character guid
    /// string parses, while "abc" makes TryParse return false and throws ArgumentException, so no
    /// id is built from a non-guid value.
    /// </summary>
    public static ContainerLogSessionId FromSessionId(SessionId sessionId)
    {
        if (!Guid.TryParse(sessionId.Value, out var guid))
        {
            throw new ArgumentException("Failed to create ContainerLogSessionId, value is not a guid");
        }

        return new ContainerLogSessionId(guid);
    }
}
