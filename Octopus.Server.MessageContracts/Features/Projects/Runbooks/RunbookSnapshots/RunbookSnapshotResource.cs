namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

public class RunbookSnapshotResource
{
    public required RunbookSnapshotId Id { get; init; }
    public required string Name { get; init; }
    /// <summary>Set when the snapshot was taken from a runbook kept in Git.</summary>
    public GitReferenceResource? GitReference { get; init; }
}
