/*
 * String-backed id deriving from CaseInsensitiveStringTinyType and marked IIdTinyType; the
 * parameterless constructor wraps SequentialGuidValueGenerator.SingleString().
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class InterruptionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        public InterruptionId(string value) : base(value)
        {
        }

        public InterruptionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
}
