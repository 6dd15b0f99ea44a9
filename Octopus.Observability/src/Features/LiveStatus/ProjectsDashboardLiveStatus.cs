/*
 * Roots the dashboard hierarchy: space-level flags and source types sit above project groups,
 * which nest projects, which nest environment statuses.
 */
using System.Collections.Generic;
using Octopus.Observability.MessageContracts.Features.Kubernetes;

namespace Octopus.Observability.Features.LiveStatus;

public record ProjectsDashboardLiveStatus(bool LiveStatusAvailableForSpace, bool HasK8sTargetsWithoutLiveStatusCapabilities, ICollection<ResourceSourceType> LiveStatusSourceTypes, ICollection<ProjectGroupLiveStatus> ProjectGroups);
