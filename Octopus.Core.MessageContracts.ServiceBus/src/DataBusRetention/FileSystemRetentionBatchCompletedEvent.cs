/*
 * Event carrying only the retention job id when a file system batch completes.
 */
using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention;

[MessageContract]
public record FileSystemRetentionBatchCompletedEvent(DataBusRetentionJobId Id) : IEvent;
