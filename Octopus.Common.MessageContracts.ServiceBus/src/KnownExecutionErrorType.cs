/*
 * Names the categories a KnownExecutionErrorDto reports through ErrorType, from generic exceptions
 * to deployment, cancellation and connection failures.
 */
namespace Octopus.Common.MessageContracts.ServiceBus
{
    public enum KnownExecutionErrorType
    {
        /// <summary>
        /// As the first member, Exception is the value that an unset field of this type holds.
        /// </summary>
        Exception,
        GeneralError,
        KnownDeploymentFailure,
        ActionFailed,
        ActivityFailed,
        TaskCancelled,
        OperationCanceled,
        ControlledFailure,
        AggregateException,
        TargetInvocation,
        TransientDeploymentTarget,
        HalibutClient,
        ObjectDisposed,
        SshEndpointConnection,
        ControlledActionFailed,
        ForcedGuidedFailure,
        ManualActionAborted,
        ThreadAbort
    }
}
