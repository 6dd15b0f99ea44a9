/*
 * Pairs an instance's live and sync status with when it was recorded.
 */
using Octopus.Observability.Models;
using NodaTime;

namespace Octopus.Observability.Features.Caching;

public record CachedApplicationInstanceStatus(ApplicationInstanceLiveStatus Status, SyncStatusCode SyncStatus, Instant LastUpdated);
