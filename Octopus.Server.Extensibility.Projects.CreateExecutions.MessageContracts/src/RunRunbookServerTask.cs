/*
 * Pairs a runbook run id with a server task id. Both properties are get-only and set once by the
 * public constructor, so the pair cannot change after construction.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class RunRunbookServerTask
    {
        /// <summary>
        /// This constructor is protected and assigns nothing, so both ids stay unset and the
        /// Required checks below apply to them.
        /// </summary>
        protected RunRunbookServerTask()
        {
        }

        public RunRunbookServerTask(RunbookRunId runbookRunId, ServerTaskId serverTaskId)
        {
            RunbookRunId = runbookRunId;
            ServerTaskId = serverTaskId;
        }

        [Required]
        public RunbookRunId RunbookRunId { get; }

        [Required]
        public ServerTaskId ServerTaskId { get; }
    }
}
