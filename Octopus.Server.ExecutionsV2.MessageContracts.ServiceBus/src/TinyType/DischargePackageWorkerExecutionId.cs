/*
 * A typed string id with a generated default from SequentialGuidValueGenerator.SingleString().
 * Because the string constructor is internal, other assemblies use
 * ToDischargePackageWorkerExecutionId to wrap an existing string, which it passes through
 * unchanged.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class DischargePackageWorkerExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal DischargePackageWorkerExecutionId(string value) : base(value)
        {
        }

        public DischargePackageWorkerExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }

    public static class DischargePackageWorkerExecutionIdExtensionMethods
    {
        public static DischargePackageWorkerExecutionId ToDischargePackageWorkerExecutionId(this string value)
        {
            return new DischargePackageWorkerExecutionId(value);
        }
    }
}
