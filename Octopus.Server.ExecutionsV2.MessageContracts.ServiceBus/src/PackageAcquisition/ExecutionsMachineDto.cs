/*
 * Holds a snapshot of a machine for use in execution messages: its identity, endpoint, agent
 * version, health, policy, platform details and precheck data. Subclasses supply the machine kind
 * through the protected constructor. Every value is assigned to a get-only property there and
 * cannot change afterwards.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Versioning.Semver;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public abstract class ExecutionsMachineDto
    {
        /// <summary>
        /// The parameters arrive in a different order from the property declarations; for example,
        /// EndpointDto is third here but declared near the end below. Callers must follow this
        /// parameter order, and named arguments help avoid mixing up the many adjacent strings and
        /// bools.
        /// </summary>
        protected ExecutionsMachineDto(string id,
            string name,
            EndpointDto endpointDto,
            SemanticVersion semanticVersion,
            bool isInProcess,
            bool isDisabled,
            ExecutionsMachineStatus? healthStatus,
            DateTimeOffset? healthLastChecked,
            ExecutionsMachinePolicyId machinePolicyId,
            string slug,
            bool? isRunningInContainer,
            string operatingSystem,
            string architecture,
            MachinePrecheckDto precheck)
        {
            Id = id;
            Name = name;
            EndpointDto = endpointDto;
            SemanticVersion = semanticVersion;
            IsInProcess = isInProcess;
            IsDisabled = isDisabled;
            HealthStatus = healthStatus;
            HealthLastChecked = healthLastChecked;
            MachinePolicyId = machinePolicyId;
            Slug = slug;
            IsRunningInContainer = isRunningInContainer;
            OperatingSystem = operatingSystem;
            Architecture = architecture;
            Precheck = precheck;
        }
        
        public string Id { get; }
        public string Name { get; }
        public bool IsInProcess { get; }
        public bool IsDisabled { get; }
        /// <summary>
        /// Both health fields are nullable and set independently, so either one can be present
        /// without the other.
        /// </summary>
        public ExecutionsMachineStatus? HealthStatus { get; }
        public DateTimeOffset? HealthLastChecked { get; }
        public ExecutionsMachinePolicyId MachinePolicyId { get; }
        public string Slug { get; }
        public bool? IsRunningInContainer { get; }
        public string OperatingSystem { get; }
        public string Architecture { get; }
        public EndpointDto EndpointDto { get; }
        public SemanticVersion SemanticVersion { get; }
        public MachinePrecheckDto Precheck { get; }
    }
}
