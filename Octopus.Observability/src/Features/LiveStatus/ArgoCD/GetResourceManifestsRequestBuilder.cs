/*
 * Builds the request that asks an Argo CD gateway for one resource's live manifest within one
 * application. A caller makes it with the parent application, calls WithAppliedResource or
 * WithChildResource, then Build. Both With methods write the same fields, so the last call wins.
 */
using Octopus.ArgoCD.Gateway.MessageContracts;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Observability.Models;
using KubernetesTinyTypes = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Features.LiveStatus.ArgoCD
{
    public class GetResourceManifestsRequestBuilder
    {
        readonly ArgoCDApplication application;
        /// <summary>
        /// Holds the enum's default value until a With method runs.
        /// </summary>
        ResourceType resourceType;
        /// <summary>
        /// This field and the two below stay null until a With method runs; Build turns them into
        /// empty strings.
        /// </summary>
        KubernetesTinyTypes.KubernetesNamespace ns;
        KubernetesTinyTypes.KubernetesResourceName name;
        GroupVersionKind gvk;

        public GetResourceManifestsRequestBuilder(ArgoCDApplication application)
        {
            this.application = application;
        }

        public GetResourceManifestsRequestBuilder WithAppliedResource(PresentKubernetesMonitoredResource resource)
        {
            name = resource.Name;
            ns = resource.KubernetesNamespace;
            gvk = resource.GroupVersionKind;
            resourceType = ResourceType.Applied;
            return this;
        }

        public GetResourceManifestsRequestBuilder WithChildResource(ChildKubernetesMonitoredResource resource)
        {
            name = resource.Name;
            ns = resource.KubernetesNamespace;
            gvk = resource.GroupVersionKind;
            resourceType = ResourceType.Child;
            return this;
        }

        public GetResourceManifestsRequest Build()
        {
            // A new GUID is generated on each Build, so two builds from one builder give different
            // RequestIds.
            var request = new GetResourceManifestsRequest()
            {
                RequestId = Guid.NewGuid().ToString(),
                ResourceType = resourceType,
                ApplicationName = application.Name,
                ApplicationNamespace = application.KubernetesNamespace.Value,
                ApplicationProject = application.ProjectName.Value,
                ResourceName = name?.Value ?? string.Empty,
                ResourceNamespace = ns?.Value ?? string.Empty,
                ResourceGroup = gvk?.Group ?? string.Empty,
                ResourceVersion = gvk?.Version ?? string.Empty,
                ResourceKind = gvk?.Kind ?? string.Empty
            };
            return request;
        }
    }
}
