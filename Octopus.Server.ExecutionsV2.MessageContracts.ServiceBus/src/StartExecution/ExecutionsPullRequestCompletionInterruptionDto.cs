/*
 * Pull request completion interruption record holding two completion flags. It has no responsible
 * user and passes null to the base record.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public record ExecutionsPullRequestCompletionInterruptionDto(

    ExecutionsInterruptionId Id,
    DateTimeOffset? Completed,
    bool AllPullRequestsCompleted,
    bool AllPullRequestsMerged) : ExecutionsInterruptionDto(Id, Completed, null);
