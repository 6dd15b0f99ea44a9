namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>
    /// A status line shown on a task, such as why it waits.
    /// </summary>
    public class ServerTaskStatusMessage
    {
        public string? Title { get; set; }
        public string? Message { get; set; }
        public ServerTaskMessageCategory Category { get; set; }
    }
}
