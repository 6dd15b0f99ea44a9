/*
 * Gives the overall live status for an application instance, shown on dashboards.
 */
namespace Octopus.Observability.Models;

public enum ApplicationInstanceLiveStatus
{
    Unknown,
    OutOfSync,
    Progressing,
    Degraded,
    Missing,
    Healthy,
    NotSupported,
    Waiting,
    Unavailable,
    Stale
}
