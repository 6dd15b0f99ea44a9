/*
 * Command carrying a full live status snapshot for one application instance on one machine, with
 * resources split into present, child, missing and unknown groups. SyncLiveStatusResourcesCommand
 * sends only ids and keys, but each entry here carries resource details such as status. The
 * response type carries no data.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class ReplaceLiveStatusResourcesCommand : ICommand<ReplaceLiveStatusResourcesCommand, ReplaceLiveStatusResourcesResponse>
{
    /// <summary>
    /// Leaves all four collections null; use the public constructor, or assign each collection,
    /// before sending.
    /// </summary>
    protected ReplaceLiveStatusResourcesCommand()
    {
    }

    public ReplaceLiveStatusResourcesCommand(ApplicationInstanceId applicationInstanceId, MachineId machineId, ICollection<PresentMonitoredResourceResource> presentMonitoredResources,
        ICollection<ChildMonitoredResourceResource> childMonitoredResources, ICollection<MissingMonitoredResourceResource> missingMonitoredResources, ICollection<UnknownMonitoredResourceResource> unknownMonitoredResources)
    {
        ApplicationInstanceId = applicationInstanceId;
        MachineId = machineId;
        PresentMonitoredResources = presentMonitoredResources;
        ChildMonitoredResources = childMonitoredResources;
        MissingMonitoredResources = missingMonitoredResources;
        UnknownMonitoredResources = unknownMonitoredResources;
    }

    [Required] public ApplicationInstanceId ApplicationInstanceId { get; set; }

    [Required] public MachineId MachineId { get; set; }

    /// <summary>
    /// Required only checks for null, so an empty collection passes validation and stands for no
    /// resources in that group.
    /// </summary>
    [Required] public ICollection<PresentMonitoredResourceResource> PresentMonitoredResources { get; set; }

    [Required] public ICollection<ChildMonitoredResourceResource> ChildMonitoredResources { get; set; }

    [Required] public ICollection<MissingMonitoredResourceResource> MissingMonitoredResources { get; set; }

    [Required] public ICollection<UnknownMonitoredResourceResource> UnknownMonitoredResources { get; set; }
}
