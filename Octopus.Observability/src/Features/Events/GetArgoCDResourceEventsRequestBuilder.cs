/*
 * Builds a gateway request for the events of one resource inside an Argo CD application. The
 * constructor fixes the application, and WithPresentResource or WithChildResource fill in the
 * resource's name, namespace and uid; a later call overwrites the values set by an earlier one.
 * Build copies the application fields every time and copies each resource field only when it has
 * been set.
 */
using Octopus.ArgoCD.Gateway.MessageContracts;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Observability.Models;

namespace Octopus.Observability.Features.Events;

public class GetArgoCDResourceEventsRequestBuilder
{
    private readonly ArgoCDApplication application;
    private string? resourceName;
    private string? resourceNamespace;
    private string? resourceUid;

    public GetArgoCDResourceEventsRequestBuilder(ArgoCDApplication application)
    {
        this.application = application;
    }

    public GetArgoCDResourceEventsRequestBuilder WithPresentResource(PresentKubernetesMonitoredResource resource)
    {
        resourceName = resource.Name.Value;
        resourceNamespace = resource.KubernetesNamespace?.Value;
        // The uid is the string form of the resource Id's underlying value.
        resourceUid = resource.Id.Value.ToString();

        return this;
    }

    public GetArgoCDResourceEventsRequestBuilder WithChildResource(ChildKubernetesMonitoredResource resource)
    {
        resourceName = resource.Name.Value;
        resourceNamespace = resource.KubernetesNamespace?.Value;
        resourceUid = resource.Id.Value.ToString();

        return this;
    }

    public GetResourceEventsRequest Build()
    {
        // Each Build call produces a new RequestId, so building twice gives two distinct requests.
        var request = new GetResourceEventsRequest
        {
            RequestId = Guid.NewGuid().ToString(),
            ApplicationName = application.Name,
            ApplicationProject = application.ProjectName.Value,
            ApplicationNamespace = application.KubernetesNamespace.Value
        };

        // Null fields are left unset rather than assigned. If neither With method was called, the
        // request carries only the application fields.
        if (resourceName is not null)
            request.ResourceName = resourceName;
        if (resourceUid is not null)
            request.ResourceUid = resourceUid;
        if (resourceNamespace is not null)
            request.ResourceNamespace = resourceNamespace;

        return request;
    }
}
