using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookProcesses;

/// <summary>The id of a runbook process, or of the frozen copy a run used.</summary>
public class RunbookProcessId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public RunbookProcessId(string value) : base(value)
    {
    }
}
