/*
 * Command naming a retention job, a cutoff instant and a batch duration for the next Azure Files
 * deletion batch.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention;

[MessageContract]
public record DeleteNextBatchFromAzureFilesCommand(
    DataBusRetentionJobId Id,
    Instant DeleteBefore,
    Duration BatchDuration) : ICommand;
