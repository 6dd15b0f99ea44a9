// Bridge for a send option of later NServiceBus versions, missing from the served 7.0.1:
// marks the message so that its receiver starts a new trace rather than continuing the sender's.
namespace NServiceBus
{
    public static class TracingOptionsExtensions
    {
        public const string StartNewTraceHeader = "NServiceBus.OpenTelemetry.StartNewTrace";

        public static void StartNewTraceOnReceive(this SendOptions options)
        {
            options.SetHeader(StartNewTraceHeader, bool.TrueString);
        }
    }
}
