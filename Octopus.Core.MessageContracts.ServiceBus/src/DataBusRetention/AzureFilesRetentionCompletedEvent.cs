using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention
{
    /// <summary>
    /// The event that is fired when there are no further files to process, meaning the entire batch of work is complete.
    ///
    /// Fired by
    /// - <see cref="AzureFilesRetentionCompletedEvent"/>
    ///   At the end of its file processing and entire batch of work is completed <see cref="AzureFilesRetentionCompletedEvent"/>
    ///   will be fired and no more events will be fired for this job.
    /// </summary>
    [MessageContract]
    public record AzureFilesRetentionCompletedEvent(DataBusRetentionJobId Id) : IEvent, NServiceBus.IEvent;
}
