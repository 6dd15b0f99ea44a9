/*
 * Extends the base live-status response, which takes the machine statuses and summary, with Argo
 * CD instance statuses that only this class can assign, because the setter is private.
 */
using System.ComponentModel.DataAnnotations;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class GetArgoCDLiveStatusResponse : GetLiveStatusResponse
{
    /// <summary>
    /// Leaves ArgoCDInstanceStatuses null. Only derived types can call this constructor.
    /// </summary>
    protected GetArgoCDLiveStatusResponse()
    {
    }

    public GetArgoCDLiveStatusResponse(
        IReadOnlyCollection<KubernetesMachineLiveStatusResource> machineStatuses,
        IReadOnlyCollection<KubernetesArgoCDInstanceLiveStatusResource> argoCDInstanceStatuses,
        LiveStatusSummaryResource summary) : base(machineStatuses, summary)
    {
        ArgoCDInstanceStatuses = argoCDInstanceStatuses;
    }

    [Required]
    public IReadOnlyCollection<KubernetesArgoCDInstanceLiveStatusResource> ArgoCDInstanceStatuses { get; private set; }
}
