using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>The id by which another part knows an interruption it asked for.</summary>
public class ExternalInterruptionId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ExternalInterruptionId(string value) : base(value)
    {
    }
}
