/*
 * Same shape as the Azure Files command, for a file system batch: job id, cutoff instant and batch
 * duration.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention;

[MessageContract]
public record DeleteNextBatchFromFileSystemCommand(
    DataBusRetentionJobId Id,
    Instant DeleteBefore,
    Duration BatchDuration) : ICommand;
