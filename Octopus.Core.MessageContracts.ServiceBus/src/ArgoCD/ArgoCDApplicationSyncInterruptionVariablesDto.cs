/*
 * Record grouping application sources for a sync interruption with an optional timeout.
 */
using System.Collections.Generic;

namespace Octopus.Core.MessageContracts.ServiceBus.ArgoCD;

/// <summary>
/// A null TimeoutSeconds means no timeout was supplied; the list may hold any number of sources,
/// including none.
/// </summary>
public record ArgoCDApplicationSyncInterruptionVariablesDto(List<ArgoCDApplicationSyncInterruptionApplicationSourceDto> ApplicationSources, int? TimeoutSeconds);
