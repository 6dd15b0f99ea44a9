/*
 * A typed string id that other assemblies can only generate, via the parameterless constructor
 * using SequentialGuidValueGenerator.SingleString().
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class OctoParallelForReleasePackageLocksExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal OctoParallelForReleasePackageLocksExecutionId(string value) : base(value)
        {
        }

        public OctoParallelForReleasePackageLocksExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
}
