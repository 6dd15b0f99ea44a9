using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.WorkerPools;

/// <summary>A worker pool named by its id or its name.</summary>
public class WorkerPoolIdOrName : CaseInsensitiveStringTinyType, IIdOrNameTinyType
{
    public WorkerPoolIdOrName(string value) : base(value)
    {
    }
}
