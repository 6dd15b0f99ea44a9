/*
 * Carries the projects page's rolled-up live status: a flag saying whether live status is
 * available in the space, plus one rollup for each project group, each holding its projects'
 * rollups.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Octopus.Server.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetProjectsPageLiveStatusRollupBffResponse
{
    public GetProjectsPageLiveStatusRollupBffResponse(bool liveStatusAvailableForSpace, IEnumerable<ProjectGroupLiveStatusRollupResource> projectGroups)
    {
        LiveStatusAvailableForSpace = liveStatusAvailableForSpace;
        // ToList runs the given sequence once, so a lazy enumerable is evaluated here and later
        // reads see a fixed list.
        ProjectGroups = projectGroups.ToList();
    }

    [Required] public bool LiveStatusAvailableForSpace { get; private set; }

    [Required] public List<ProjectGroupLiveStatusRollupResource> ProjectGroups { get; private set; }
}
