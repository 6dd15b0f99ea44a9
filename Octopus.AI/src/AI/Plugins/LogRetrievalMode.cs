/*
 * Five log retrieval modes; none has an assigned value, so they run 0 to 4 in order.
 */
namespace Octopus.AI.Plugins;

public enum LogRetrievalMode
{
    SmartSummary,
    Search,
    LineRange,
    Tail,
    LogLevel
}
