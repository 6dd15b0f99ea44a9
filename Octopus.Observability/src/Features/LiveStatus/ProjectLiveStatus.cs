/*
 * Describes one project's live status as the resource source types it uses plus a collection of
 * environment-and-tenant status entries.
 */
using System.Collections.Generic;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Observability.Features.LiveStatus;

public record ProjectLiveStatus(ProjectId Id, ICollection<ResourceSourceType> LiveStatusSourceTypes, ICollection<EnvironmentLiveStatus> Environments);
