/*
 * Sync status values for a resource, with Unknown as zero.
 */
namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public enum SyncStatusCodeResource
{
    Unknown = 0,
    InSync = 1,
    OutOfSync = 2,
    NotApplicable = 3,
}
