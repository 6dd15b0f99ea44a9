/*
 * Gives a data bus retention job its own Guid-backed identifier type, built from a given Guid or a
 * newly generated one.
 */
using System;
using Octopus.TinyTypes;
using Octopus.Data.Model;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention
{
    public class DataBusRetentionJobId : GuidTinyType
    {
        public DataBusRetentionJobId(Guid value) : base(value)
        {
        }

        public DataBusRetentionJobId() : this(SequentialGuidValueGenerator.Single())
        {
        }
    };
}
