/*
 * A typed string id whose parameterless constructor takes its value from
 * SequentialGuidValueGenerator.SingleString(). The string constructor is internal, so other
 * assemblies wrap an existing string through ToAcquisitionTaskPlanExecutionId.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class AcquisitionTaskPlanExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal AcquisitionTaskPlanExecutionId(string value) : base(value)
        {
        }

        public AcquisitionTaskPlanExecutionId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
    }

    public static class AcquisitionTaskPlanExecutionIdExtensionMethods
    {
        public static AcquisitionTaskPlanExecutionId ToAcquisitionTaskPlanExecutionId(this string value)
        {
            return new AcquisitionTaskPlanExecutionId(value);
        }
    }
}
