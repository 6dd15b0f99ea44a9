/*
 * A typed string id, either generated by the parameterless constructor from
 * SequentialGuidValueGenerator.SingleString() or wrapped from an existing string by
 * ToCalamariExecutionId. That extension is the public route to the internal string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class CalamariExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal CalamariExecutionId(string value) : base(value)
        {
        }

        public CalamariExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class CalamariExecutionIdExtensionMethods
    {
        public static CalamariExecutionId ToCalamariExecutionId(this string value)
        {
            return new CalamariExecutionId(value);
        }
    }
}
