/*
 * Event carrying only the retention job id for completed file system retention.
 */
using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention;

[MessageContract]
public record FileSystemRetentionCompletedEvent(DataBusRetentionJobId Id) : IEvent;
