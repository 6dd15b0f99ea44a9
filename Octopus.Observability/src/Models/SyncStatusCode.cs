/*
 * Sync states comparing a resource's desired and actual configuration.
 */
namespace Octopus.Observability.Models;

public enum SyncStatusCode
{
    Unknown,
    InSync,
    OutOfSync,
    NotApplicable,
    GitDrift,
    Waiting,
    Unavailable,
}
