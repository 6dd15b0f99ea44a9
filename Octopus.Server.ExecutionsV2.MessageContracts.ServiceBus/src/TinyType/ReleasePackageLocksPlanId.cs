/*
 * A typed string id, either generated from SequentialGuidValueGenerator.SingleString() or wrapped
 * unchanged from an existing string by ToReleasePackageLocksPlanId. That extension is the public
 * route to the internal string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ReleasePackageLocksPlanId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ReleasePackageLocksPlanId(string value) : base(value)
        {
        }

        public ReleasePackageLocksPlanId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }
    
    public static class ReleasePackageLocksPlanIdExtensionMethods
    {
        public static ReleasePackageLocksPlanId ToReleasePackageLocksPlanId(this string value)
        {
            return new ReleasePackageLocksPlanId(value);
        }
    }
}
