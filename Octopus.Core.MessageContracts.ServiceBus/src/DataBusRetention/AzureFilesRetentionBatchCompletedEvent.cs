using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention
{
    /// <summary>
    /// An event that can be raised to indicate a batch of data bus data files have been processed and retained or deleted.
    ///
    /// Fired by
    /// - <see cref="AzureFilesRetentionCompletedEvent"/>
    ///   Although the fired <see cref="AzureFilesRetentionBatchCompletedEvent"/> initially has null data for <see cref="DataBusRetentionBatchResult.FilesPreviouslyDeleted"/> and <see cref="DataBusRetentionBatchResult.FilesPreviouslyRetained"/>
    ///   and null data for <see cref="DataBusRetentionBatchResult.FilesDeleted"/>, <see cref="DataBusRetentionBatchResult.FilesRetained"/> and all the file lists of those.
    /// - <see cref="CheckDataBusRetentionTimeoutCommand"/>
    ///   Although the fired <see cref="AzureFilesRetentionBatchCompletedEvent"/> will contain the most up to date values above.
    /// </summary>
    [MessageContract]
    public record AzureFilesRetentionBatchCompletedEvent(DataBusRetentionJobId Id) : IEvent, NServiceBus.IEvent;
}
