/*
 * A typed string id that is either generated from SequentialGuidValueGenerator.SingleString() or
 * built from any existing string through the public constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ActionExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        public ActionExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }

        public ActionExecutionId(string value) : base(value)
        {
        }
    }
}
