/*
 * Command starting a retention job. It gives a cutoff instant, a per-batch duration, an overall
 * job duration limit and whether Azure Files are included.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.MessageContracts.ServiceBus.DataBusRetention;

[MessageContract]
public record InitiateDataBusRetentionCommand(
    DataBusRetentionJobId Id,
    Instant DeleteBefore,
    Duration BatchDuration,
    Duration MaxJobDuration,
    bool IncludeAzureFiles) : ICommand;
