/*
 * Header names for delayed processing. DelayedProcessing sets ProcessAtOrAfter and
 * DelayedMessageId.
 */
namespace Octopus.ServiceBus.Abstractions;

public static class DelayedProcessingHeaders
{
    public const string ProcessAtOrAfter = "Octopus.ProcessAtOrAfter";
    public const string DelayedMessageId = "Octopus.ProcessAtOrAfter.DelayedMessageId";
    public const string OriginalMessageId = "Octopus.ProcessAtOrAfter.OriginalMessageId";
}
