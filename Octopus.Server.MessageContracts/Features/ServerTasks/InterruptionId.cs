using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>The id of an interruption of a server task.</summary>
public class InterruptionId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public InterruptionId(string value) : base(value)
    {
    }
}
