using Octopus.Server.MessageContracts;
using NodaTime;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention
{
    /// <summary>
    /// Indicates that the data bus retention job has completed successfully.
    ///
    /// Fired by
    /// - <see cref="AzureFilesRetentionCompletedEvent"/>
    ///   The job itself fires this event after all files have been processed, no further events will be fired for this job.
    /// </summary>
    [MessageContract]
    public record DataBusRetentionCompletedEvent(DataBusRetentionJobId Id, int TotalBatchesProcessed, Duration TotalDuration) : IEvent, NServiceBus.IEvent;
}
