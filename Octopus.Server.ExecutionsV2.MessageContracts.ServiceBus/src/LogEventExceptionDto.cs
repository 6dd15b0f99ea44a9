/*
 * Serialisable form of an exception: message, stack trace, full ToString text, a nested inner
 * exception of the same type, and a KnownExecutionErrorType that IsOperationCanceledException can
 * classify.
 */
using Octopus.Common.MessageContracts.ServiceBus;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class LogEventExceptionDto
    {
        public LogEventExceptionDto(string message, string stackTrace, string originalExceptionToString, LogEventExceptionDto innerException, KnownExecutionErrorType knownExecutionErrorType)
        {
            Message = message;
            StackTrace = stackTrace;
            OriginalExceptionToString = originalExceptionToString;
            InnerException = innerException;
            KnownExecutionErrorType = knownExecutionErrorType;
        }

        public string Message { get; }

        public string StackTrace { get; }

        public string OriginalExceptionToString { get; }

        /// <summary>
        /// Nesting this type builds a chain that mirrors an exception's inner exceptions, one
        /// object per level.
        /// </summary>
        public LogEventExceptionDto InnerException { get; }

        public KnownExecutionErrorType KnownExecutionErrorType { get; private set; }
    }
}
