/*
 * Carries one log entry across the bus: its correlation id, category, text, exception details,
 * time and progress, each assigned once in the constructor with no setter afterwards.
 */
using System;
using System.Diagnostics;
using Octopus.Diagnostics;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    /// <summary>
    /// A subset of LogEvent, which is fully immutable and so compatible with message contracts
    /// </summary>
    [DebuggerDisplay("Category: {" + nameof(Category) + "}, Message: {" + nameof(MessageText) + "}")]
    public class LogEventDto
    {
        public LogEventDto(string correlationId, LogCategory category, string messageText, LogEventExceptionDto error, DateTimeOffset occurred, int progressPercentage)
        {
            CorrelationId = correlationId;
            Category = category;
            MessageText = messageText;
            Error = error;
            Occurred = occurred;
            // Stored as given; nothing keeps it within 0 to 100.
            ProgressPercentage = progressPercentage;
        }

        public string CorrelationId { get; }

        public LogCategory Category { get; }

        public string MessageText { get; }

        public LogEventExceptionDto Error { get; }

        /// <summary>
        /// DateTimeOffset keeps the sender's offset alongside the moment.
        /// </summary>
        public DateTimeOffset Occurred { get; }

        public int ProgressPercentage { get; }
    }
}
