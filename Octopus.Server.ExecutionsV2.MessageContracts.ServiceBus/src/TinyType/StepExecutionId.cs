/*
 * A typed string id, generated from SequentialGuidValueGenerator.SingleString() or wrapped
 * unchanged from an existing string by ToStepExecutionId. That extension is the public route to
 * the internal string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class StepExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal StepExecutionId(string value) : base(value)
        {
        }

        public StepExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class StepExecutionIdExtensionMethods
    {
        public static StepExecutionId ToStepExecutionId(this string value)
        {
            return new StepExecutionId(value);
        }
    }
}
