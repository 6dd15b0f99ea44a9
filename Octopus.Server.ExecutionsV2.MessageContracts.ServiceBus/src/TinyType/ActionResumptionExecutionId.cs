/*
 * A typed string id where only the parameterless constructor, which uses
 * SequentialGuidValueGenerator.SingleString(), is public. Wrapping an existing string is limited
 * to this assembly.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ActionResumptionExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        public ActionResumptionExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }

        internal ActionResumptionExecutionId(string value) : base(value)
        {
        }
    }
}
