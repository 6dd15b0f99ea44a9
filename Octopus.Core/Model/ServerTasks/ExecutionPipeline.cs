namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>The pipeline that executes a server task (kept in the ServerTask table's ExecutionPipeline column).</summary>
    public enum ExecutionPipeline
    {
        V1,
        V2Resilient,
        Complete
    }
}
