/*
 * Carries, as a bus event, which runbook run changed state, what the change was and the
 * correlation id of the task log written for it.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

namespace Octopus.Core.Features.Runbooks.MessageContracts
{
    /// <summary>
    /// Published on the bus when a runbook run changes state.
    /// </summary>
    public class RunbookRunEventV2 : IEvent
    {
        /// <summary>
        /// All three values are set once here; the properties have no setters, so the event cannot
        /// change after it is published.
        /// </summary>
        public RunbookRunEventV2(RunbookRunId runbookRunId, RunbookRunEventType eventType, CorrelationId taskLogCorrelationId)
        {
            RunbookRunId = runbookRunId;
            EventType = eventType;
            TaskLogCorrelationId = taskLogCorrelationId;
        }

        public RunbookRunId RunbookRunId { get; }
        public RunbookRunEventType EventType { get; }
        public CorrelationId TaskLogCorrelationId { get; }
    }
}
