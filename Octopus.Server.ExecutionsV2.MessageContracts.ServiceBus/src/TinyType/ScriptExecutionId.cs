/*
 * A typed string id, generated from SequentialGuidValueGenerator.SingleString() or wrapped
 * unchanged from an existing string by ToScriptExecutionId. That extension is the public route to
 * the internal string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ScriptExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ScriptExecutionId(string value) : base(value)
        {
        }

        public ScriptExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class ScriptExecutionIdExtensionMethods
    {
        public static ScriptExecutionId ToScriptExecutionId(this string value)
        {
            return new ScriptExecutionId(value);
        }
    }
}
