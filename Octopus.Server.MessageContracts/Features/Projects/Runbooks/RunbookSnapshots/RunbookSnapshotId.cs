using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

/// <summary>The id of a runbook snapshot.</summary>
public class RunbookSnapshotId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public RunbookSnapshotId(string value) : base(value)
    {
    }
}
