/*
 * A runbook process, identified by its id, with its steps; Steps starts as an empty list.
 */
using System.Collections.Generic;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookProcesses;

public class RunbookProcessV2Resource
{
    public required RunbookProcessId Id { get; init; }
    public List<ProcessElementResource> Steps { get; init; } = [];
}
