using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>The id of a server task.</summary>
public class ServerTaskId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ServerTaskId(string value) : base(value)
    {
    }
}
