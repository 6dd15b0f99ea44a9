namespace Octopus.Core.Features.Runbooks.MessageContracts
{
    /// <summary>
    /// What happened to a runbook run.
    /// </summary>
    public enum RunbookRunEventType
    {
        Queued,
        Started,
        Completed,
        Failed,
        Cancelled,
        Resumed
    }
}
