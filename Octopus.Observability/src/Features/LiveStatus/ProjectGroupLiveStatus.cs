/*
 * Gathers the live statuses of projects under a single project group id.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.ProjectGroups;

namespace Octopus.Observability.Features.LiveStatus;

public record ProjectGroupLiveStatus(ProjectGroupId Id, ICollection<ProjectLiveStatus> Projects);
