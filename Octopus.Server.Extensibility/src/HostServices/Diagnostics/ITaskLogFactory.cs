using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.Extensibility.HostServices.Diagnostics
{
    /// <summary>
    /// Opens the logs of server tasks by correlation id, and the blocks nested within them.
    /// </summary>
    public interface ITaskLogFactory
    {
        /// <summary>The log with this correlation id, opened if it is not yet.</summary>
        ITaskLog Create(CorrelationId correlationId);

        /// <summary>The log with this correlation id; throws if none was opened.</summary>
        ITaskLog Get(CorrelationId correlationId);

        /// <summary>Opens a block, with its own log, under the given log.</summary>
        ITaskLog CreateBlock(ITaskLog parent, string name);

        void Finish(ITaskLog taskLog);
    }
}
