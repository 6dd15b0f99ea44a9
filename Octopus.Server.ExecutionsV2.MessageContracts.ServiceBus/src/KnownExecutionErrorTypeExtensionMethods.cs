/*
 * Classifies known execution error types: IsOperationCanceledException returns true for
 * OperationCanceled and TaskCancelled, and false for every other value, including numbers not
 * defined in the enum.
 */
using Octopus.Common.MessageContracts.ServiceBus;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public static class KnownExecutionErrorTypeExtensionMethods
    {
        public static bool IsOperationCanceledException(this KnownExecutionErrorType knownExecutionErrorType)
        {
            switch (knownExecutionErrorType)
            {
                case KnownExecutionErrorType.OperationCanceled:
                case KnownExecutionErrorType.TaskCancelled:
                    return true;

                default:
                    return false;
            }
        }
    }
}
