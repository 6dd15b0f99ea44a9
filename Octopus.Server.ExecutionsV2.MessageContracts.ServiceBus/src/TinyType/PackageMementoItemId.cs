/*
 * A typed string id, either generated from SequentialGuidValueGenerator.SingleString() or wrapped
 * unchanged from an existing string by ToPackageMementoItemId, the public route to the internal
 * string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class PackageMementoItemId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal PackageMementoItemId(string value) : base(value)
        {
        }

        public PackageMementoItemId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }

    public static class PackageMementoItemIdExtensionMethods
    {
        public static PackageMementoItemId ToPackageMementoItemId(this string value)
        {
            return new PackageMementoItemId(value);
        }
    }
}
