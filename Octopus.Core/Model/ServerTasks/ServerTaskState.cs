/*
 * Lifecycle states of a server task; ServerTaskStateExtensions groups them.
 */
namespace Octopus.Core.Model.ServerTasks
{
    public enum ServerTaskState
    {
        Queued,
        Executing,
        Failed,
        Canceled,
        TimedOut,
        Success,
        Cancelling
    }
}
