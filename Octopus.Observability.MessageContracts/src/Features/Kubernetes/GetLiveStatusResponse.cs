/*
 * Carries a live status reply: one KubernetesMachineLiveStatusResource per machine plus a single
 * LiveStatusSummaryResource with overall status, health, sync state and update time.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetLiveStatusResponse
{
    protected GetLiveStatusResponse()
    { 
    }
    
    /// <summary>
    /// Both values are stored as given, not copied; each must be non-null to pass Required
    /// validation.
    /// </summary>
    public GetLiveStatusResponse(IReadOnlyCollection<KubernetesMachineLiveStatusResource> machineStatuses, LiveStatusSummaryResource summary)
    {
        MachineStatuses = machineStatuses;
        Summary = summary;
    }
    
    [Required]
    public IReadOnlyCollection<KubernetesMachineLiveStatusResource> MachineStatuses { get; private set; }
    
    [Required]
    public LiveStatusSummaryResource Summary { get; private set; }
}
