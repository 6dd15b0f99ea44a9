/*
 * A typed string id whose parameterless constructor takes
 * SequentialGuidValueGenerator.SingleString(). The internal string constructor is reachable from
 * other assemblies only through ToFinalizeProcessExecutionInvocationExecutionId, which wraps the
 * given string unchanged.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class FinalizeProcessExecutionInvocationExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal FinalizeProcessExecutionInvocationExecutionId(string value) : base(value)
        {
        }

        public FinalizeProcessExecutionInvocationExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class FinalizeProcessExecutionInvocationExecutionIdExtensionMethods
    {
        public static FinalizeProcessExecutionInvocationExecutionId ToFinalizeProcessExecutionInvocationExecutionId(this string value)
        {
            return new FinalizeProcessExecutionInvocationExecutionId(value);
        }
    }
}
