namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>How much of the task cap a server task takes.</summary>
    public static class TaskWeights
    {
        public const int Normal = 1;
    }
}
