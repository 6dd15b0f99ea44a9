/*
 * Health states that a monitored resource or application instance can report.
 */
namespace Octopus.Observability.Models;

public enum HealthStatusCode
{
    Unknown,
    Degraded,
    Missing,
    Suspended,
    Progressing,
    Healthy,
    NotApplicable,
}
