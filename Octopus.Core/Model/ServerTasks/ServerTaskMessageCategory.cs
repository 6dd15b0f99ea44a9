/*
 * Kinds of task status message, set as ServerTaskStatusMessage.Category.
 */
namespace Octopus.Core.Model.ServerTasks
{
    public enum ServerTaskMessageCategory
    {
        Run,
        Wait,
        Terminate,
        Error
    }
}
