/*
 * A typed string id, generated from SequentialGuidValueGenerator.SingleString() or built from any
 * string through its public constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

public class ExecutionsInterruptionId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ExecutionsInterruptionId(string value) : base(value)
    {
    }

    public ExecutionsInterruptionId() : this(SequentialGuidValueGenerator.SingleString())
    {
    }
}
