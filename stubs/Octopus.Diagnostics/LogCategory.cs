// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served): the level of
// a log entry.
namespace Octopus.Diagnostics;

public enum LogCategory
{
    Trace,
    Verbose,
    Info,
    Warning,
    Error,
    Fatal
}
