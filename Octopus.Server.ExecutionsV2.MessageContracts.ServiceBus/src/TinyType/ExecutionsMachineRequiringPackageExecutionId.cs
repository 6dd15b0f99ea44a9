/*
 * A typed string id generated from SequentialGuidValueGenerator.SingleString() by the
 * parameterless constructor. Alternatively, ToExecutionsMachineRequiringPackageExecutionId, the
 * public route to the internal string constructor, wraps an existing string and passes it through
 * without changes.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ExecutionsMachineRequiringPackageExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ExecutionsMachineRequiringPackageExecutionId(string value) : base(value)
        {
        }

        public ExecutionsMachineRequiringPackageExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class ExecutionsMachineRequiringPackageExecutionIdExtensionMethods
    {
        public static ExecutionsMachineRequiringPackageExecutionId ToExecutionsMachineRequiringPackageExecutionId(this string value)
        {
            return new ExecutionsMachineRequiringPackageExecutionId(value);
        }
    }
}
