/*
 * Response to the sync command that lists the applied resources and child resource keys reported
 * as missing.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class SyncLiveStatusResourcesResponse
{
    protected SyncLiveStatusResourcesResponse()
    {
    }

    /// <summary>
    /// Takes the applied resources first and the child keys second, which is the reverse of the
    /// property order, so check the argument order when calling it.
    /// </summary>
    public SyncLiveStatusResourcesResponse(IReadOnlyCollection<UnexpectedAppliedResource> missingAppliedResources, IReadOnlyCollection<ResourceKey> missingChildrenResources)
    {
        MissingAppliedResources = missingAppliedResources;
        MissingChildrenResources = missingChildrenResources;
    }

    [Required] public IReadOnlyCollection<ResourceKey> MissingChildrenResources { get; set; }

    [Required] public IReadOnlyCollection<UnexpectedAppliedResource> MissingAppliedResources { get; set; }
}
