/*
 * A typed string id whose only public constructor takes its value from
 * SequentialGuidValueGenerator.SingleString(). Wrapping an existing string stays inside this
 * assembly.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class OctoParallelForPackageAcquisitionSinglePackageExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal OctoParallelForPackageAcquisitionSinglePackageExecutionId(string value) : base(value)
        {
        }

        public OctoParallelForPackageAcquisitionSinglePackageExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
}
