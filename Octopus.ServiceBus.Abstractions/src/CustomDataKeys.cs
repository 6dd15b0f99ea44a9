/*
 * Shared string keys for custom data. Each key equals its own constant name. They cover space,
 * server task, execution owner, and the trace and span ids for execution and
 * unresponsive-execution detection.
 */
namespace Octopus.ServiceBus.Abstractions;

public static class CustomDataKeys
{
    public const string SpaceId = "SpaceId";
    public const string ServerTaskId = "ServerTaskId";
    public const string ProcessExecutionTraceId = "ProcessExecutionTraceId";
    public const string ProcessExecutionSpanId = "ProcessExecutionSpanId";
    public const string UnresponsiveExecutionDetectionTraceId = "UnresponsiveExecutionDetectionTraceId";
    public const string UnresponsiveExecutionDetectionSpanId = "UnresponsiveExecutionDetectionSpanId";
    public const string ProcessExecutionOwnerId = "ProcessExecutionOwnerId";
}
