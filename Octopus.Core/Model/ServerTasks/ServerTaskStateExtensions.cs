/*
 * Groups task states: Failed, Canceled, TimedOut and Success count as completed, Executing and
 * Cancelling as running, and Queued as neither.
 */
namespace Octopus.Core.Model.ServerTasks
{
    public static class ServerTaskStateExtensions
    {
        public static bool IsCompleted(this ServerTaskState state)
            => state is ServerTaskState.Failed or ServerTaskState.Canceled or ServerTaskState.TimedOut or ServerTaskState.Success;

        public static bool IsRunning(this ServerTaskState state)
            => state is ServerTaskState.Executing or ServerTaskState.Cancelling;
    }
}
