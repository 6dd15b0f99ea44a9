/*
 * Serves a live-status request for the manifest of one Argo CD resource. After a view-permission
 * check, Handle asks whether the source ID names a known Argo CD gateway; if it does, it returns
 * only the stored target spec of the Argo CD application matched by UID, with no live manifest or
 * diff. Otherwise GetResourceManifestFromArgoCD resolves a stream connection and request builder,
 * finds the application instance and the monitored resource (applied first, then child), and sends
 * one unary message over the gateway stream. CreateResponse turns the JSON manifests in the reply
 * into YAML and, when it can, attaches a unified diff.
 */
using System.Data;
using Octopus.ArgoCD.Gateway.MessageContracts;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Features.Kubernetes.Diffing;
using Octopus.Core.Grpc.Stream;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.Models;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

namespace Octopus.Observability.Features.LiveStatus.ArgoCD;

public class GetLiveArgoCDResourceManifestRequestHandler : IHandleRequest<GetLiveArgoCDResourceManifestRequest, GetResourceManifestResponse>
{
    readonly IArgoCDApplicationRepository argoCDApplicationRepository;
    readonly IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore;
    readonly IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
    readonly IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;
    readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
    readonly IUnaryStreamConnectionManager<GetResourceManifestsResponse, GetResourceManifestsRequest> streamConnectionManager;
    readonly IApplicationInstanceRepository applicationInstanceRepository;

    public GetLiveArgoCDResourceManifestRequestHandler(
        IArgoCDApplicationRepository argoCDApplicationRepository,
        IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayDocumentStore,
        IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
        IApplicationInstanceRepository applicationInstanceRepository,
        IAccessChecker<ViewLiveStatusRequest> accessChecker,
        IUnaryStreamConnectionManager<GetResourceManifestsResponse, GetResourceManifestsRequest> streamConnectionManager)
    {
        this.argoCDApplicationRepository = argoCDApplicationRepository;
        this.gatewayDocumentStore = gatewayDocumentStore;
        this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
        this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
        this.accessChecker = accessChecker;
        this.streamConnectionManager = streamConnectionManager;
        this.applicationInstanceRepository = applicationInstanceRepository;
    }

    /// <summary>
    /// The view check runs before any store is read, so the request's space, project, environment
    /// and tenant scope gates both the gateway path and the stream path.
    /// </summary>
    public async Task<GetResourceManifestResponse> Handle(GetLiveArgoCDResourceManifestRequest request, CancellationToken cancellationToken)
    {
        accessChecker.AssertCanView(
            new ViewLiveStatusRequest(
                request.SpaceId,
                request.ProjectId,
                request.EnvironmentId,
                request.TenantId));

        // The same source ID is read as a gateway ID here, and is only treated as one if the query
        // below finds a gateway with that exact ID.
        var possibleGatewayId = request.SourceId.ToArgoCDGatewayId();

        // If the source ID is actually for an Argo CD Gateway, the appliedKubernetesMonitoredResourceRepository.TryGet will not find
        // an applied resource, given this source ID. Therefore, we try to find an Argo CD Gateway with this ID. If we do
        // find one, then we try to get the Argo CD Application that is linked to the provided resource ID. In the event
        // that we cannot find one with the request source ID, we fall through to the original implementation of this
        // code using the AppliedKubernetesMonitoredResource
        if (await gatewayDocumentStore
                .Query()
                .Where(g => g.Id == possibleGatewayId)
                .AnyAsync(cancellationToken))
        {
            // On this path the request's resource ID is read as a desired resource ID whose value
            // is used as the Argo CD application's UID, looked up only within the matched gateway.
            var resourceId = request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId();
            var application =
                await argoCDApplicationRepository.TryGetByUid((Guid)resourceId.Value, possibleGatewayId, cancellationToken);
            if (application == null)
            {
                throw new EntityNotFoundException($"Unable to find ArgoCDApplication with UID {resourceId.Value} in ArgoCD Instance {possibleGatewayId}");
            }

            var targetManifest = application.GetManifestSpecAsYaml();

            // An application can be found but still have no readable spec, which is reported as a
            // domain error rather than as a missing entity.
            if (targetManifest == null)
            {
                throw new DomainException($"Unable to retrieve spec from manifest for ArgoCDApplication with UID {resourceId.Value} in ArgoCD Instance {possibleGatewayId}");
            }

            // We dont have a live manifest and we can't display a manifest diff, so just return the target manifest
            return new GetResourceManifestResponse(targetManifest);
        }

        // Only StreamConnectionNotFoundException is translated into a message about gateway
        // health; any other exception from the stream path propagates unchanged.
        try
        {
            return await GetResourceManifestFromArgoCD(request, cancellationToken);
        }
        catch (StreamConnectionNotFoundException)
        {
            throw new DomainException("Failed to load manifests. Check that your Argo CD gateway is healthy and running the latest version.");
        }
    }

    async Task<GetResourceManifestResponse> GetResourceManifestFromArgoCD(GetLiveArgoCDResourceManifestRequest request, CancellationToken cancellationToken)
    {
        // The helper works out which stream connection carries the request for this source and
        // returns a builder that still needs the resource added before Build is called.
        var (streamConnectionId, requestBuilder) =
            await ArgoCDResourceGrpcHelpers.GetStreamConnectionIdAndRequestBuilder(
                request.SourceId,
                argoCDApplicationRepository,
                gatewayDocumentStore,
                cancellationToken);
        // The monitored resources are stored per application instance, so the instance for this
        // space, project, environment and tenant must be resolved before either resource lookup.
        var applicationInstance =
            await applicationInstanceRepository.Get(
                request.SpaceId,
                request.ProjectId,
                request.EnvironmentId,
                request.TenantId,
                cancellationToken);

        var monitoredResource = await appliedKubernetesMonitoredResourceRepository.TryGet(
            applicationInstance.Id,
            request.SourceId,
            request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(),
            cancellationToken);

        // Three cases: a present applied resource is sent as is; no applied resource at all falls
        // back to the child resource lookup; any other non-null kind of applied resource is
        // reported as not found without trying the child store.
        switch (monitoredResource)
        {
            case PresentKubernetesMonitoredResource presentResource:
            {
                var grpcRequest = requestBuilder.WithAppliedResource(presentResource).Build();
                return CreateResponse(await streamConnectionManager.SendUnaryMessage(streamConnectionId, grpcRequest, cancellationToken));
            }
            case null:
            {
                // The same request ID is read a second time, now as a Kubernetes monitored
                // resource ID, since child resources are keyed differently from applied ones.
                var childResource = await childKubernetesMonitoredResourceRepository.TryGet(
                    applicationInstance.Id,
                    request.SourceId,
                    request.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(),
                    cancellationToken);

                if (childResource == null)
                {
                    throw new EntityNotFoundException("Unable to load Kubernetes Monitored Resource information");
                }

                var grpcRequest = requestBuilder.WithChildResource(childResource).Build();
                return CreateResponse(await streamConnectionManager.SendUnaryMessage(streamConnectionId, grpcRequest, cancellationToken));
            }
            default:
                throw new EntityNotFoundException("No Kubernetes Monitored Resource information found");
        }
    }

    /// <summary>
    /// The live manifest is always converted to YAML; the desired manifest is set only when
    /// TargetManifest is non-empty. The diff needs both PredictedLiveManifest and
    /// NormalizedLiveManifest to be non-empty and the generator to return output; for example, a
    /// reply with an empty NormalizedLiveManifest still yields live and desired YAML but leaves
    /// Diff null.
    /// </summary>
    static GetResourceManifestResponse CreateResponse(GetResourceManifestsResponse response)
    {
        LiveResourceDiff? diff = null;

        if (!string.IsNullOrEmpty(response.PredictedLiveManifest) && !string.IsNullOrEmpty(response.NormalizedLiveManifest))
        {
            var predictedManifestYaml = JsonManifestToYamlConverter.JsonToYaml(response.PredictedLiveManifest);
            var normalizedManifestYaml = JsonManifestToYamlConverter.JsonToYaml(response.NormalizedLiveManifest);

            // Predicted YAML is passed first and normalized YAML second, so the diff reads as
            // changes from the predicted state to the normalized live state; swapping them
            // reverses every added and removed line.
            var generatedDiffOutput =
                UnifiedDiffGenerator.Generate(predictedManifestYaml, normalizedManifestYaml);

            // A null result from the generator leaves Diff null, so callers cannot tell that case
            // apart from missing input manifests.
            if (generatedDiffOutput != null)
            {
                diff = new LiveResourceDiff(predictedManifestYaml, normalizedManifestYaml, generatedDiffOutput);
            }
        }

        return new GetResourceManifestResponse(JsonManifestToYamlConverter.JsonToYaml(response.LiveManifest))
        {
            DesiredManifest = !string.IsNullOrEmpty(response.TargetManifest) ? JsonManifestToYamlConverter.JsonToYaml(response.TargetManifest) : null,
            Diff = diff
        };
    }
}
