/*
 * A typed string id with no generated default, built either from a plain string or from a
 * WorkerPoolId.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ExecutionsWorkerPoolId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ExecutionsWorkerPoolId(string value) : base(value)
        {
        }
    }

    public static class ExecutionsWorkerPoolIdExtensionMethods
    {
        public static ExecutionsWorkerPoolId ToExecutionsWorkerPoolId(this string value)
        {
            return new ExecutionsWorkerPoolId(value);
        }

        /// <summary>
        /// Copies the WorkerPoolId's underlying string, so both ids hold the same text but remain
        /// different types.
        /// </summary>
        public static ExecutionsWorkerPoolId ToExecutionsWorkerPoolId(this WorkerPoolId value)
        {
            return new ExecutionsWorkerPoolId(value.Value);
        }
    }
}
