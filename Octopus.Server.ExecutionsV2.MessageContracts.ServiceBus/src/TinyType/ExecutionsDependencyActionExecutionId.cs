/*
 * A typed string id, generated from SequentialGuidValueGenerator.SingleString() by the
 * parameterless constructor or wrapped unchanged from an existing string by
 * ToExecutionsDependencyActionExecutionId. That extension is the public route past the internal
 * string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ExecutionsDependencyActionExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ExecutionsDependencyActionExecutionId(string value) : base(value)
        {
        }

        public ExecutionsDependencyActionExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class ExecutionsDependencyActionExecutionIdExtensionMethods
    {
        public static ExecutionsDependencyActionExecutionId ToExecutionsDependencyActionExecutionId(this string value)
        {
            return new ExecutionsDependencyActionExecutionId(value);
        }
    }
}
