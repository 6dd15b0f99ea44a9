using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>The id by which another server knows one of this server's tasks.</summary>
public class ExternalServerTaskId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ExternalServerTaskId(string value) : base(value)
    {
    }
}
