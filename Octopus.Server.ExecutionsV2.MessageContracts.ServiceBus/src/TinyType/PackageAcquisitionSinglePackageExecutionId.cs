/*
 * A typed string id generated from SequentialGuidValueGenerator.SingleString() by the
 * parameterless constructor. Code outside this assembly wraps an existing string through
 * ToPackageAcquisitionSinglePackageExecutionId, which calls the internal string constructor with
 * the value unchanged.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class PackageAcquisitionSinglePackageExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal PackageAcquisitionSinglePackageExecutionId(string value) : base(value)
        {
        }

        public PackageAcquisitionSinglePackageExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }

    public static class PackageAcquisitionSinglePackageExecutionIdExtensionMethods
    {
        public static PackageAcquisitionSinglePackageExecutionId ToPackageAcquisitionSinglePackageExecutionId(this string value)
        {
            return new PackageAcquisitionSinglePackageExecutionId(value);
        }
    }
}
