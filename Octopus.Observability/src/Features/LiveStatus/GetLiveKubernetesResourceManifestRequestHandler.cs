/*
 * Serves the older manifest request by turning it into the V2 request, handing it to the V2
 * handler, and mapping the V2 response back to the older shape. A missing live manifest becomes a
 * not-found error here, while the desired manifest and diff may still be null.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Observability.Features.LiveStatus;

public class GetLiveKubernetesResourceManifestRequestHandler : IHandleRequest<GetLiveKubernetesResourceManifestRequest, GetResourceManifestResponse>
{
    readonly GetLiveKubernetesResourceManifestRequestV2Handler v2Handler;

    public GetLiveKubernetesResourceManifestRequestHandler(GetLiveKubernetesResourceManifestRequestV2Handler v2Handler)
    {
        this.v2Handler = v2Handler;
    }

    public async Task<GetResourceManifestResponse> Handle(GetLiveKubernetesResourceManifestRequest request, CancellationToken cancellationToken)
    {
        // TenantId is set in the initializer rather than the constructor, so a null tenant passes
        // through unchanged.
        var requestV2 = new GetLiveKubernetesResourceManifestRequestV2(
            request.SpaceId,
            request.ProjectId,
            request.EnvironmentId,
            request.SourceId,
            request.DesiredOrKubernetesMonitoredResourceId
        ) { TenantId = request.TenantId };

        var responseV2 = await v2Handler.Handle(requestV2, cancellationToken);

        // The older response is built around the live manifest, so without one the request fails.
        if (responseV2.LiveManifest == null)
            throw new EntityNotFoundException("Could not find Kubernetes manifest content for '" + request.DesiredOrKubernetesMonitoredResourceId + "'");

        return new GetResourceManifestResponse(responseV2.LiveManifest)
        {
            DesiredManifest = responseV2.DesiredManifest,
            Diff = responseV2.Diff != null
                ? new LiveResourceDiff(responseV2.Diff.Left, responseV2.Diff.Right, responseV2.Diff.Diff)
                : null
        };
    }
}
