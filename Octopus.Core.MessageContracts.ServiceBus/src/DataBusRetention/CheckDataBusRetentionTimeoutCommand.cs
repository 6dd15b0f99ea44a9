using NServiceBus;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention
{
    /// <summary>
    /// Checks if the data bus retention process has timed out and completes if it has.
    ///
    /// Fired by
    /// - <see cref="AzureFilesRetentionBatchCompletedEvent"/>
    ///   Only if the <see cref="DataBusRetentionJob.ProcessingStart" /> has a non null value.
    /// </summary>
    [MessageContract]
    public record CheckDataBusRetentionTimeoutCommand(DataBusRetentionJobId Id) : ICommand;
}
