namespace Octopus.Core.Tasks
{
    /// <summary>
    /// What a precondition answers for a task: run it now, keep it waiting, or fail it, with the
    /// reason to show.
    /// </summary>
    public class TaskPreconditionCheckResult
    {
        TaskPreconditionCheckResult(TaskPreconditionOutcome outcome, string? message, string preconditionName)
        {
            Outcome = outcome;
            Message = message;
            PreconditionName = preconditionName;
        }

        public TaskPreconditionOutcome Outcome { get; }
        public string? Message { get; }
        public string PreconditionName { get; }

        public static TaskPreconditionCheckResult RunNow(string preconditionName) => new(TaskPreconditionOutcome.RunNow, null, preconditionName);
        public static TaskPreconditionCheckResult Wait(string? message, string preconditionName) => new(TaskPreconditionOutcome.Wait, message, preconditionName);
        public static TaskPreconditionCheckResult Fail(string? message, string preconditionName) => new(TaskPreconditionOutcome.Fail, message, preconditionName);
    }
}
