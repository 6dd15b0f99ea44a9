using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention
{
    /// <summary>
    /// The event that is fired when processing of all batches has timed out.
    ///
    /// Fired by
    /// - <see cref="CheckDataBusRetentionTimeoutCommand"/>
    /// </summary>
    [MessageContract]
    public record DataBusRetentionTimedOutEvent(DataBusRetentionJobId Id, int TotalBatchesProcessed) : IEvent, NServiceBus.IEvent;
}
