// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served): the server's
// own log, as opposed to a task's log.
namespace Octopus.Diagnostics;

public interface ISystemLog : ILog
{
}
