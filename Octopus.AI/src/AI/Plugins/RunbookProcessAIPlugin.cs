/*
 * Lets an AI agent, through Semantic Kernel functions, read the runbook process that a given
 * server task actually ran, rather than the project's current one. GetRunbookProcessSnapshot walks
 * a chain of mediator requests: server task, then runbook run, then runbook snapshot, then the
 * frozen process, which is loaded from Git at the snapshot's commit or from the database.
 * GetRunbookStep reruns that whole chain on each call and picks one step from the result. The
 * injected mediator is the only state, and every lookup goes through it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.SemanticKernel;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookProcesses;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.AI.Plugins
{
    [UsedImplicitly]
    public class RunbookProcessAIPlugin : IAIPlugin
    {
        /// <summary>
        /// All server data comes from requests sent through this mediator, and nothing is cached,
        /// so each call repeats its lookups.
        /// </summary>
        readonly IMediator mediator;

        public RunbookProcessAIPlugin(IMediator mediator)
        {
            this.mediator = mediator;
        }

        /// <summary>
        /// The Description text is what the model reads as this tool's documentation, so a change
        /// to the parameters or behaviour should be reflected there too.
        /// </summary>
        [KernelFunction("GetRunbookProcessSnapshot")]
        [Description("Retrieves the complete frozen runbook process snapshot that was used for a specific runbook run/server task.\n\nThis returns the EXACT overview of the runbook process (steps, actions, configurations) that was executed during the runbook run,\neven if the project's runbook process has been modified since then.\n\nUse this when you need to:\n- Understand what configuration/scripts were used in the failed runbook run\n- See the exact steps and actions that ran\n- Analyze the runbook process structure\n- Debug issues related to runbook configuration\n\nParameters:\n- serverTaskId: The ID of the runbook run/server task to retrieve the process for\n\nNote: Use 'GetRunbookStep' tool to get details about a specific step within this runbook process.")]
        public async Task<RunbookProcessV2Resource> GetRunbookProcessSnapshot(string serverTaskId, CancellationToken cancellationToken)
        {
            // First, get the server task to retrieve the RunbookRunId
            var serverTaskResponse = await mediator.Request(new GetServerTaskRequest(serverTaskId.ToServerTaskId()), cancellationToken);
            var task = serverTaskResponse.Task;

            // Verify this is a runbook run task
            if (task.Name != "RunbookRun")
                throw new InvalidOperationException($"ServerTask {serverTaskId} is not a runbook run task. Task name: {task.Name}");

            // Extract the RunbookRunId from the task arguments
            if (!task.Arguments.TryGetValue("RunbookRunId", out var runbookRunIdArg))
                throw new InvalidOperationException($"ServerTask {serverTaskId} does not have a RunbookRunId in its arguments");

            // The stored argument is turned into text and then into a runbook run id; the check
            // below stops the chain if that conversion yields null or the task has no space, since
            // the later requests are scoped by space.
            var runbookRunId = runbookRunIdArg.ToString().ToRunbookRunId();

            if (runbookRunId is null || task.SpaceId is null)
                throw new InvalidOperationException($"ServerTask {serverTaskId} has an invalid RunbookRunId or SpaceId");

            // Get the runbook run to find the snapshot ID
            var runbookRunResponse = await mediator.Request(new GetRunbookRunByIdRequest(task.SpaceId, runbookRunId), cancellationToken);
            // The run supplies the two keys the following requests need: the snapshot it was
            // created from and the id of its frozen process.
            var runbookRun = runbookRunResponse.RunbookRun;

            // Get the runbook snapshot
            var runbookSnapshotResponse = await mediator.Request(
                new GetRunbookSnapshotByIdRequest(task.SpaceId, runbookRun.RunbookSnapshotId.ToRunbookSnapshotId()),
                cancellationToken);
            // A snapshot with a Git commit is read from Git at that exact commit; without one, the
            // frozen process is read from the database by its id.
            var runbookSnapshot = runbookSnapshotResponse.RunbookSnapshot;

            // Now get the frozen runbook process for the snapshot using V2
            if (runbookSnapshot.GitReference?.GitCommit != null)
            {
                // Git-based
                var response = await mediator.Request(
                    new GetRunbookProcessByIdWithProjectIdInGitRequestV2(
                        runbookRun.FrozenRunbookProcessId.ToRunbookProcessId(),
                        runbookRun.ProjectId,
                        runbookRun.SpaceId,
                        runbookSnapshot.GitReference.GitCommit.ToGitUnknownRef()),
                    cancellationToken);

                return response.RunbookProcess;
            }
            else
            {
                // Database-based
                var response = await mediator.Request(
                    new GetRunbookProcessByIdWithProjectIdInDatabaseRequestV2(
                        runbookRun.FrozenRunbookProcessId.ToRunbookProcessId(),
                        runbookRun.ProjectId,
                        runbookRun.SpaceId),
                    cancellationToken);

                return response.RunbookProcess;
            }
        }

        [KernelFunction("GetRunbookStep")]
        [Description("Retrieves a specific runbook step from the frozen runbook process snapshot for a server task.\n\nThis is useful when you need detailed information about a single step.\nReturns the step with all its actions, properties, and configurations.\n\nParameters:\n- serverTaskId: The ID of the runbook run/server task\n- stepName: The name of the step to retrieve (case-insensitive partial match)")]
        public async Task<ProcessElementResource?> GetRunbookStep(string serverTaskId, string stepName, CancellationToken cancellationToken)
        {
            // The full task, run, snapshot and process chain runs again here, so any exception
            // thrown there, such as the one for a non-runbook task, also comes out of this method.
            var frozenProcess = await GetRunbookProcessSnapshot(serverTaskId, cancellationToken);
            // Only DeploymentStepResource elements are searched, and the first one in process
            // order whose name contains stepName, ignoring case, is returned: with steps 'Backup
            // DB' and 'Restore DB', stepName 'db' returns 'Backup DB'. Null is returned when
            // nothing matches.
            return frozenProcess.Steps.FirstOrDefault(s => s is DeploymentStepResource && s.Name.Contains(stepName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
