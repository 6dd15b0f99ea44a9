/*
 * Mutable description of one action planned for execution: its id, name, type, version, machine,
 * context values, package and requirement flags, worker pool, condition, and the ids or names of
 * the triggering action and of the process template consuming it.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.WorkerPools;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class PlannedActionDto
    {
        public PlannedActionDto(string actionId, string name, string actionType, string version, string machineId, Dictionary<string, string> context, bool isPackageStep, bool isRequired, WorkerPoolId workerPoolId, ExecutionActionCondition condition, bool isFromStepPackage, string triggeringActionId, string triggeringActionName, string processTemplateConsumingActionName)
        {
            ActionId = actionId;
            Name = name;
            ActionType = actionType;
            Version = version;
            MachineId = machineId;
            // Unlike PackageAcquisitionInformationDto, the context dictionary is kept by
            // reference, so later changes made through the caller's dictionary show here.
            Context = context;
            IsPackageStep = isPackageStep;
            IsRequired = isRequired;
            WorkerPoolId = workerPoolId;
            Condition = condition;
            IsFromStepPackage = isFromStepPackage;
            TriggeringActionId = triggeringActionId;
            TriggeringActionName = triggeringActionName;
            ProcessTemplateConsumingActionName = processTemplateConsumingActionName;
        }

        /// <summary>
        /// Every property has a public setter, so any value may be replaced after construction.
        /// </summary>
        public string ActionId { get; set; }

        public string Name { get; set; }

        public string ActionType { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// A plain string, unlike the MachineId type used by CompleteScriptSideEffect.
        /// </summary>
        public string MachineId { get; set; }

        public Dictionary<string, string> Context { get; set; }

        public bool IsPackageStep { get; set; }

        public bool IsRequired { get; set; }

        public WorkerPoolId WorkerPoolId { get; set; }

        public ExecutionActionCondition Condition { get; set; }

        public bool IsFromStepPackage { get; set; }

        public string TriggeringActionId { get; set; }

        public string TriggeringActionName { get; set; }

        public string ProcessTemplateConsumingActionName { get; set; }
    }
}
