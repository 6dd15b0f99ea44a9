using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Diagnostics;

/// <summary>Ties together the log and messages of one piece of work.</summary>
public class CorrelationId : CaseInsensitiveStringTinyType
{
    public CorrelationId(string value) : base(value)
    {
    }
}
