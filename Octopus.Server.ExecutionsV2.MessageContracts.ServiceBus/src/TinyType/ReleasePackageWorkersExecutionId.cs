/*
 * A typed string id whose parameterless constructor uses
 * SequentialGuidValueGenerator.SingleString(). Because the string constructor is internal, other
 * assemblies wrap an existing string with ToReleasePackageWorkersExecutionId, which passes it
 * through as is.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ReleasePackageWorkersExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ReleasePackageWorkersExecutionId(string value) : base(value)
        {
        }

        public ReleasePackageWorkersExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }

    public static class ReleasePackageWorkersExecutionIdExtensionMethods
    {
        public static ReleasePackageWorkersExecutionId ToReleasePackageWorkersExecutionId(this string value)
        {
            return new ReleasePackageWorkersExecutionId(value);
        }
    }
}
