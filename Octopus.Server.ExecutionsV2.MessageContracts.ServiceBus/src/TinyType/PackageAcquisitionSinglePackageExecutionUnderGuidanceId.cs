/*
 * A typed string id whose only public constructor generates its value from
 * SequentialGuidValueGenerator.SingleString(). Constructing it from a given string is internal to
 * this assembly.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class PackageAcquisitionSinglePackageExecutionUnderGuidanceId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal PackageAcquisitionSinglePackageExecutionUnderGuidanceId(string value) : base(value)
        {
        }

        public PackageAcquisitionSinglePackageExecutionUnderGuidanceId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
}
