using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts.Features.ProjectGroups;

namespace Octopus.Core.Features.Dashboard.Bff.Mapping;

public static class ProjectGroupingExtensions
{
    /// <summary>The projects by their group, groups and projects in the order first met.</summary>
    public static IEnumerable<IGrouping<ProjectGroupId, Project>> GroupByProjectGroupId(this IEnumerable<Project> projects)
        => projects.GroupBy(p => p.ProjectGroupId.ToProjectGroupId()!);
}
