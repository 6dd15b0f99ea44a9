/*
 * Command that reports the live state of monitored resources for one application instance and
 * machine, split into four collections: present, child, missing and unknown resources. Unlike the
 * session contracts, every property here has a public setter, so values can be replaced after
 * construction. The response carries no data.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class UpdateLiveStatusResourcesCommand(
    ApplicationInstanceId applicationInstanceId,
    MachineId machineId,
    ICollection<PresentMonitoredResourceResource> presentMonitoredResources,
    ICollection<ChildMonitoredResourceResource> childMonitoredResources,
    ICollection<MissingMonitoredResourceResource> missingMonitoredResources,
    ICollection<UnknownMonitoredResourceResource> unknownMonitoredResources)
    : ICommand<UpdateLiveStatusResourcesCommand, UpdateLiveStatusResourcesResponse>
{
    /// <summary>
    /// Passes null! for all six parameters, so every required property stays null until assigned;
    /// null! only silences nullable warnings.
    /// </summary>
    protected UpdateLiveStatusResourcesCommand() : this(
        null!,
        null!,
        null!,
        null!,
        null!,
        null!)
    {
    }

    [Required]
    public ApplicationInstanceId ApplicationInstanceId { get; set; } = applicationInstanceId;

    [Required]
    public MachineId MachineId { get; set; } = machineId;

    [Required]
    public ICollection<PresentMonitoredResourceResource> PresentMonitoredResources { get; set; } = presentMonitoredResources;

    [Required]
    public ICollection<ChildMonitoredResourceResource> ChildMonitoredResources { get; set; } = childMonitoredResources;

    [Required]
    public ICollection<MissingMonitoredResourceResource> MissingMonitoredResources { get; set; } = missingMonitoredResources;

    [Required]
    public ICollection<UnknownMonitoredResourceResource> UnknownMonitoredResources { get; set; } = unknownMonitoredResources;
}

[MessageContract]
public class UpdateLiveStatusResourcesResponse
{
    /// <summary>
    /// Explicit empty public constructor; the type has no state to set.
    /// </summary>
    public UpdateLiveStatusResourcesResponse()
    {
    }
}
