/*
 * A typed string id, generated from SequentialGuidValueGenerator.SingleString(), that also
 * implements deep cloning and typed equality.
 */
using System;
using Octopus.Data.Model;
using Octopus.Data.Model.Cloning;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class OfflineDropOperationId : CaseInsensitiveStringTinyType, IIdTinyType, IDeepCloneable<OfflineDropOperationId>, IEquatable<OfflineDropOperationId>
    {
        internal OfflineDropOperationId(string value) : base(value)
        {
        }

        public OfflineDropOperationId() : this(SequentialGuidValueGenerator.SingleString())
        {
        }
        
        /// <summary>
        /// Returns this same instance, so a clone is reference-equal to its source.
        /// </summary>
        public OfflineDropOperationId DeepClone()
        {
            return this;
        }

        /// <summary>
        /// The cast to object selects the base Equals(object) overload, so typed equality gives the
        /// same answer as the base class's equality.
        /// </summary>
        public bool Equals(OfflineDropOperationId? other)
        {
            return base.Equals((object?)other);
        }
    }
}
