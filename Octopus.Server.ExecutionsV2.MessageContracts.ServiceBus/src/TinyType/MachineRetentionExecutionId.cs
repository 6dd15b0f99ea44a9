/*
 * A typed string id that other assemblies can only generate, through the parameterless constructor
 * using SequentialGuidValueGenerator.SingleString().
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class MachineRetentionExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal MachineRetentionExecutionId(string value) : base(value)
        {
        }

        public MachineRetentionExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
}
