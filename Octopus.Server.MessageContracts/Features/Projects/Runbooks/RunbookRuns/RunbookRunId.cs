using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

/// <summary>The id of a run of a runbook.</summary>
public class RunbookRunId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public RunbookRunId(string value) : base(value)
    {
    }
}
