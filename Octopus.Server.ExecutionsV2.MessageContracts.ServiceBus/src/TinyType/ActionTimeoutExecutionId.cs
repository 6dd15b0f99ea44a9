using System;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    /// <summary>
    /// Backed by a Guid, not a case-insensitive string like most ids in this namespace.
    /// </summary>
    public class ActionTimeoutExecutionId : GuidTinyType
    {
        /// <summary>
        ///     The ActionTimeoutExecutionId is semi deterministic.  By itself it's constructed with a new guid so that if you
        ///     run the same action twice you get a different id, but if you re-create the action that matches the timeout plan
        ///     and calculate the ActionExecutionId again then you'll have the same ActionTimeoutExecutionId.
        /// </summary>
        public ActionTimeoutExecutionId(Guid value) : base(value)
        {
        }

        /// <summary>
        /// Uses Guid.NewGuid instead of the sequential generator, so successive ids are random and
        /// not ordered.
        /// </summary>
        public ActionTimeoutExecutionId() : base(Guid.NewGuid())
        {
        }
    }
}
