/*
 * A typed string id with no generated default. The constructor is internal, so other assemblies
 * create it from a string with ToExecutionsMachinePolicyId.
 */
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ExecutionsMachinePolicyId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ExecutionsMachinePolicyId(string value) : base(value)
        {
        }
    }
    
    public static class ExecutionsMachinePolicyIdExtensionMethods
    {
        public static ExecutionsMachinePolicyId ToExecutionsMachinePolicyId(this string value)
        {
            return new ExecutionsMachinePolicyId(value);
        }
    }
}
