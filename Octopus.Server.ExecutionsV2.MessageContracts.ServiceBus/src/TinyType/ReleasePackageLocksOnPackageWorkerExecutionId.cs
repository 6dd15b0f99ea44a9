/*
 * A typed string id with a generated default from SequentialGuidValueGenerator.SingleString() and
 * an internal string constructor.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ReleasePackageLocksOnPackageWorkerExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ReleasePackageLocksOnPackageWorkerExecutionId(string value) : base(value)
        {
        }

        public ReleasePackageLocksOnPackageWorkerExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }

    /// <summary>
    /// ToReleasePackageLockOnPackageWorkerExecutionId returns a
    /// ReleasePackageLocksOnPackageWorkerExecutionId, wrapping the string unchanged. It is the
    /// public way for other assemblies to reach the internal constructor.
    /// </summary>
    public static class ReleasePackageLockOnPackageWorkerExecutionIdExtensionMethods
    {
        public static ReleasePackageLocksOnPackageWorkerExecutionId ToReleasePackageLockOnPackageWorkerExecutionId(this string value)
        {
            return new ReleasePackageLocksOnPackageWorkerExecutionId(value);
        }
    }
}
