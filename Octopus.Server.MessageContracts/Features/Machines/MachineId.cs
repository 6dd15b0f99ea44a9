using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Machines;

/// <summary>The id of a machine (deployment target or worker).</summary>
public class MachineId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public MachineId(string value) : base(value)
    {
    }
}
