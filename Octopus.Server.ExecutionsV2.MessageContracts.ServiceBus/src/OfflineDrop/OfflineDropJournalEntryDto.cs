/*
 * One journal entry as a positional record; only TenantId may be null, and equality compares all
 * nine values.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.OfflineDrop;

public record OfflineDropJournalEntryDto(
    string Id,
    string EnvironmentId,
    string? TenantId,
    string ProjectId,
    string PackageId,
    string PackageVersion,
    string RetentionPolicySet,
    DateTime InstalledOn,
    string DroppedTo);
