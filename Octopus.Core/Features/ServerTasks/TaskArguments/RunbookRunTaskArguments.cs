namespace Octopus.Core.Features.ServerTasks.TaskArguments
{
    /// <summary>
    /// The arguments of a "RunbookRun" server task.
    /// </summary>
    public class RunbookRunTaskArguments
    {
        public RunbookRunTaskArguments(string runbookRunId)
        {
            RunbookRunId = runbookRunId;
        }

        public string RunbookRunId { get; }
    }
}
