/*
 * Case-insensitive string id for a variable persistence command. The parameterless constructor
 * fills it with a freshly generated sequential GUID string.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class PersistUpdatedExecutionMachineVariablesCommandId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        public PersistUpdatedExecutionMachineVariablesCommandId(string value) : base(value)
        {
        }

        public PersistUpdatedExecutionMachineVariablesCommandId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
}
