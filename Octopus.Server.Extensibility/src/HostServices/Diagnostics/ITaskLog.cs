using Octopus.Diagnostics;

namespace Octopus.Server.Extensibility.HostServices.Diagnostics
{
    /// <summary>The log of one server task, or of one block within it, named by its correlation id.</summary>
    public interface ITaskLog : ILog
    {
        string CorrelationId { get; }
    }
}
