/*
 * A typed string id with no generated default. It is created from a string through
 * ToExecutionOwnerId and turned into a RunbookId by ToRunbookRunOwnerId.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ExecutionOwnerId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ExecutionOwnerId(string value) : base(value)
        {
        }
    }
    
    public static class ExecutionOwnerIdExtensionMethods
    {
        public static ExecutionOwnerId ToExecutionOwnerId(this string value)
        {
            return new ExecutionOwnerId(value);
        }
        
        /// <summary>
        /// Re-wraps the same underlying string with ToRunbookId, so whether the value is accepted
        /// as a runbook id is decided there.
        /// </summary>
        public static RunbookId ToRunbookRunOwnerId(this ExecutionOwnerId value)
        {
            return value.Value.ToRunbookId();
        }
    }
}
