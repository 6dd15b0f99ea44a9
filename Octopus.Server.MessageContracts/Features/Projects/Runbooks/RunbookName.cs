using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks;

/// <summary>The name of a runbook.</summary>
public class RunbookName : CaseInsensitiveStringTinyType
{
    public RunbookName(string value) : base(value)
    {
    }
}
