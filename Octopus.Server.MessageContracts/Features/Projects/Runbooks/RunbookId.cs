using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks;

/// <summary>The id of a runbook.</summary>
public class RunbookId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public RunbookId(string value) : base(value)
    {
    }
}
