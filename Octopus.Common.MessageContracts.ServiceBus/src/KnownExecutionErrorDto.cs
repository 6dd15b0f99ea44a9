/*
 * Holds a description of an execution error as plain values: a message, an optional stack trace,
 * the exception type name, a text form of the original error, a category and an optional nested
 * error. The nested error lets one error wrap another in a chain.
 */
namespace Octopus.Common.MessageContracts.ServiceBus
{
    public class KnownExecutionErrorDto
    {
        public KnownExecutionErrorDto(
            string message,
            string? stackTrace,
            string? exceptionTypeFullName,
            string? originalErrorAsString,
            KnownExecutionErrorType errorType,
            KnownExecutionErrorDto? innerError)
        {
            Message = message;
            StackTrace = stackTrace;
            ExceptionTypeFullName = exceptionTypeFullName;
            OriginalErrorAsString = originalErrorAsString;
            ErrorType = errorType;
            InnerError = innerError;
        }

        public string Message { get; private set; }
        public string? StackTrace { get; private set; }
        public string? ExceptionTypeFullName { get; private set; }
        public string? OriginalErrorAsString { get; private set; }
        public KnownExecutionErrorType ErrorType { get; private set; }
        /// <summary>
        /// Null ends the chain, and each level carries its own category and message.
        /// </summary>
        public KnownExecutionErrorDto? InnerError { get; private set; }
    }
}
