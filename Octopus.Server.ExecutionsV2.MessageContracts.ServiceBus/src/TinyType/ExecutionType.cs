/*
 * Kind of execution, a deployment or a runbook run; OidcTokenRequestDto carries one.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

public enum ExecutionType
{
    Deployment,
    RunbookRun
}
