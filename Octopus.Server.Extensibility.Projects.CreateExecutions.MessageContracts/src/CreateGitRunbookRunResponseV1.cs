/*
 * Wraps the RunRunbookServerTask array returned for a Git runbook-run command. Each entry pairs a
 * runbook run id with a server task id, and the constructor stores the array as given.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class CreateGitRunbookRunResponseV1 : IResponse
    {
        public CreateGitRunbookRunResponseV1(RunRunbookServerTask[] runbookRunServerTasks)
        {
            RunbookRunServerTasks = runbookRunServerTasks;
        }

        /// <summary>
        /// For arrays RequiredAttribute checks only for null, so an empty array passes validation.
        /// </summary>
        [Required]
        public RunRunbookServerTask[] RunbookRunServerTasks { get; set; }
    }
}
