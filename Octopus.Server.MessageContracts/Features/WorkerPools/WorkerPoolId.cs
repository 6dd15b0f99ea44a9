using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.WorkerPools;

/// <summary>The id of a worker pool.</summary>
public class WorkerPoolId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public WorkerPoolId(string value) : base(value)
    {
    }
}
