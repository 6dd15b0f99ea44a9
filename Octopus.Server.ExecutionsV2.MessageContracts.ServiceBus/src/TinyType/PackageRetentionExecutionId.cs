/*
 * A typed string id with a generated default from SequentialGuidValueGenerator.SingleString().
 * Since the string constructor is internal, ToPackageRetentionExecutionId is how other assemblies
 * wrap an existing string.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class PackageRetentionExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal PackageRetentionExecutionId(string value) : base(value)
        {
        }

        public PackageRetentionExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class PackageRetentionExecutionIdExtensionMethods
    {
        public static PackageRetentionExecutionId ToPackageRetentionExecutionId(this string value)
        {
            return new PackageRetentionExecutionId(value);
        }
    }
}
