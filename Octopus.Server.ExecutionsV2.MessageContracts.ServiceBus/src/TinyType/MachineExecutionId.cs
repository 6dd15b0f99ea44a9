/*
 * A typed string id whose only public constructor generates its value from
 * SequentialGuidValueGenerator.SingleString(). Wrapping a given string is internal.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class MachineExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal MachineExecutionId(string value) : base(value)
        {
        }

        public MachineExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
}
