/*
 * A typed string id generated from SequentialGuidValueGenerator.SingleString() by the
 * parameterless constructor, or wrapped unchanged from a string by the extension below.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class PackageRetentionOnMachineCommandExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal PackageRetentionOnMachineCommandExecutionId(string value) : base(value)
        {
        }

        public PackageRetentionOnMachineCommandExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    /// <summary>
    /// ToPackageRetentionOnMachineExecutionId returns a
    /// PackageRetentionOnMachineCommandExecutionId. It is the public route to that type's internal
    /// string constructor.
    /// </summary>
    public static class PackageRetentionOnMachineExecutionIdExtensionMethods
    {
        public static PackageRetentionOnMachineCommandExecutionId ToPackageRetentionOnMachineExecutionId(this string value)
        {
            return new PackageRetentionOnMachineCommandExecutionId(value);
        }
    }
}
