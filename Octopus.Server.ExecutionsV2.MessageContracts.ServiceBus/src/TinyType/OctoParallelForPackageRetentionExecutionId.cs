/*
 * A typed string id whose parameterless constructor uses
 * SequentialGuidValueGenerator.SingleString(). ToOctoParallelForPackageRetentionExecutionId is the
 * public route to the internal string constructor and wraps the given string unchanged, for
 * callers that already hold the value.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class OctoParallelForPackageRetentionExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal OctoParallelForPackageRetentionExecutionId(string value) : base(value)
        {
        }

        public OctoParallelForPackageRetentionExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class OctoParallelForPackageRetentionExecutionIdExtensionMethods
    {
        public static OctoParallelForPackageRetentionExecutionId ToOctoParallelForPackageRetentionExecutionId(this string value)
        {
            return new OctoParallelForPackageRetentionExecutionId(value);
        }
    }
}
