/*
 * Reply listing live status per project group for a space, with flags for whether live status is
 * available and whether some Kubernetes targets lack live status capabilities, plus a collection
 * of ResourceSourceType values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Octopus.Server.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetProjectsDashboardLiveStatusBffResponse
{
    /// <summary>
    /// ProjectGroups gets a fresh list from ToList, so later changes to the caller's list are not
    /// reflected, and a null items throws ArgumentNullException; LiveStatusSourceTypes keeps the
    /// caller's collection by reference.
    /// </summary>
    public GetProjectsDashboardLiveStatusBffResponse(bool liveStatusAvailableForSpace, bool hasKubernetesTargetsWithoutLiveStatusCapabilities, ICollection<ResourceSourceType> liveStatusSourceTypes, List<ProjectGroupLiveStatusResource> items)
    {
        LiveStatusAvailableForSpace = liveStatusAvailableForSpace;
        LiveStatusSourceTypes = liveStatusSourceTypes;
        HasKubernetesTargetsWithoutLiveStatusCapabilities = hasKubernetesTargetsWithoutLiveStatusCapabilities;
        ProjectGroups = items.ToList();
    }

    /// <summary>
    /// Starts both collections empty so they are not null; the two flags default to false.
    /// </summary>
    public GetProjectsDashboardLiveStatusBffResponse()
    {
        ProjectGroups = new List<ProjectGroupLiveStatusResource>();
        LiveStatusSourceTypes = new List<ResourceSourceType>();
    }
    
    [Required]
    public bool LiveStatusAvailableForSpace { get; set; }
    
    [Required]
    public bool HasKubernetesTargetsWithoutLiveStatusCapabilities { get; set; }
    
    [Required]
    public ICollection<ResourceSourceType> LiveStatusSourceTypes { get; private set; }
    
    [Required]
    public List<ProjectGroupLiveStatusResource> ProjectGroups  { get; private set; }
}
