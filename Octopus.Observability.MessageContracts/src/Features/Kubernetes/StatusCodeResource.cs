/*
 * Health status values for a resource, with Unknown as zero, the default.
 */
namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public enum StatusCodeResource
{
    Unknown = 0,
    Degraded = 1,
    Missing = 2,
    Suspended = 3,
    Progressing = 4,
    Healthy = 5,
    NotApplicable = 6,
}
