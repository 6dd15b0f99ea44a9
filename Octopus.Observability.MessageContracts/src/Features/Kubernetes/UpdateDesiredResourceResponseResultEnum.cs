/*
 * Outcomes of updating a desired resource, with Unknown at zero as the default value.
 */
namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public enum UpdateDesiredResourceResponseResultEnum
{
    Unknown = 0,
    Disabled = 1,
    InvalidManifest = 2,
    ResourceUpdated = 3,
    ResourceUpdatedAndSentToKubernetesMonitor = 4,
    NoConnectionToKubernetesMonitor = 5,
    RunbooksNotSupported = 6,
}
