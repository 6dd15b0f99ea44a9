/*
 * A typed string id with a generated default from SequentialGuidValueGenerator.SingleString() and
 * an internal string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ReleasePackageLockMachineExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ReleasePackageLockMachineExecutionId(string value) : base(value)
        {
        }

        public ReleasePackageLockMachineExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    /// <summary>
    /// ToMachinePlanExecutionId returns a ReleasePackageLockMachineExecutionId, wrapping the string
    /// unchanged. It is the public route to that type's internal constructor.
    /// </summary>
    public static class MachinePlanExecutionIdExtensionMethods
    {
        public static ReleasePackageLockMachineExecutionId ToMachinePlanExecutionId(this string value)
        {
            return new ReleasePackageLockMachineExecutionId(value);
        }
    }
}
