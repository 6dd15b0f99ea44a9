/*
 * NServiceBus command asking for a health check within a step of a process execution. It names the
 * check type and error handling as strings, carries three string arrays named for roles, specific
 * machines and excluded machines, and scopes the work to a tenant and an environment with a
 * task-log correlation id. Its HealthCheckId type is shared with
 * HealthCheckSucceededServiceBusEvent and HealthCheckFailedServiceBusEvent, which report the
 * outcome.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class HealthCheckCommand :
        ICommand,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId
    {
        public HealthCheckCommand(
            HealthCheckId healthCheckId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            string healthCheckType,
            string errorHandling,
            string[] roles,
            string[] specificMachines,
            string[] excludedMachines,
            CorrelationId taskLogCorrelationId,
            TenantId tenantId,
            DeploymentEnvironmentId environmentId)
        {
            HealthCheckId = healthCheckId;
            ProcessExecutionId = processExecutionId;
            HealthCheckType = healthCheckType;
            ErrorHandling = errorHandling;
            // The three arrays are stored by reference without copying or null checks, so changing
            // an array after construction changes what this command carries.
            Roles = roles;
            SpecificMachines = specificMachines;
            ExcludedMachines = excludedMachines;
            TaskLogCorrelationId = taskLogCorrelationId;
            TenantId = tenantId;
            EnvironmentId = environmentId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
        }

        public HealthCheckId HealthCheckId { get; }

        public ProcessExecutionId ProcessExecutionId { get; }

        /// <summary>
        /// Free-form string; no set of allowed values is enforced here.
        /// </summary>
        public string HealthCheckType { get; }
        
        public string ErrorHandling { get; }

        public string[] Roles { get; }

        public string[] SpecificMachines { get; }

        public string[] ExcludedMachines { get; }

        public CorrelationId TaskLogCorrelationId { get; }

        public TenantId TenantId { get; }

        public DeploymentEnvironmentId EnvironmentId { get; }

        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
    }
}
