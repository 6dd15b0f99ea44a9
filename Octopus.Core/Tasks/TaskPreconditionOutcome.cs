/*
 * The three answers a task precondition check can give.
 */
namespace Octopus.Core.Tasks
{
    public enum TaskPreconditionOutcome
    {
        RunNow,
        Wait,
        Fail
    }
}
