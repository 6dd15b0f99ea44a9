/*
 * Command reporting which desired resources are present, missing or unknown by id for one
 * application instance on one machine, plus keys of the child resources seen.
 * ReplaceLiveStatusResourcesCommand carries full resource details, but this command sends only ids
 * and keys. Its response names the applied resources and child keys that are reported back as
 * missing.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class SyncLiveStatusResourcesCommand : ICommand<SyncLiveStatusResourcesCommand, SyncLiveStatusResourcesResponse>
{
    /// <summary>
    /// Leaves every id and collection null until assigned.
    /// </summary>
    protected SyncLiveStatusResourcesCommand()
    {
    }

    public SyncLiveStatusResourcesCommand(ApplicationInstanceId applicationInstanceId, MachineId machineId, ICollection<DesiredResourceId> presentDesiredResourceIds,
        ICollection<DesiredResourceId> missingDesiredResourceIds, ICollection<DesiredResourceId> unknownDesiredResourceIds, ICollection<ResourceKey> childMonitoredResourceKeys)
    {
        ApplicationInstanceId = applicationInstanceId;
        MachineId = machineId;
        PresentDesiredResourceIds = presentDesiredResourceIds;
        MissingDesiredResourceIds = missingDesiredResourceIds;
        UnknownDesiredResourceIds = unknownDesiredResourceIds;
        ChildMonitoredResourceKeys = childMonitoredResourceKeys;
    }

    [Required] public ApplicationInstanceId ApplicationInstanceId { get; set; }

    [Required] public MachineId MachineId { get; set; }

    [Required] public ICollection<DesiredResourceId> PresentDesiredResourceIds { get; set; }

    [Required] public ICollection<DesiredResourceId> MissingDesiredResourceIds { get; set; }

    [Required] public ICollection<DesiredResourceId> UnknownDesiredResourceIds { get; set; }

    /// <summary>
    /// Child resources are identified by ResourceKey, which leaves out the API version, rather than
    /// by desired resource id.
    /// </summary>
    [Required] public ICollection<ResourceKey> ChildMonitoredResourceKeys { get; set; }
}
