/*
 * Carries one execution step inside a start-execution message: its identity, its ordering, the
 * package requirement, the start trigger, the run condition, its properties and its actions. The
 * constructor sets every value once, and only StartTrigger can be reassigned afterwards.
 */
using System.Collections.Generic;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution
{
    public class ExecutionStepDto
    {
        /// <summary>
        /// Stores each argument as given, with no checks. The actions list is kept by reference, so
        /// later changes to the caller's list show through Actions.
        /// </summary>
        public ExecutionStepDto(
            string id,
            string name,
            string? stepNumber,
            int stepOrder,
            bool isPreAcquisition,
            ExecutionStepPackageRequirement packageRequirement,
            ExecutionStepStartTrigger startTrigger,
            ExecutionStepCondition condition,
            PropertiesDictionary properties,
            List<ExecutionActionDto> actions,
            string slug)
        {
            Id = id;
            Name = name;
            StepNumber = stepNumber;
            StepOrder = stepOrder;
            IsPreAcquisition = isPreAcquisition;
            Slug = slug;
            PackageRequirement = packageRequirement;
            Actions = actions;
            StartTrigger = startTrigger;
            Condition = condition;
            Properties = properties;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public string? StepNumber { get; private set; }

        public int StepOrder { get; private set; }

        public bool IsPreAcquisition { get; private set; }

        public string Slug { get; private set; }

        public ExecutionStepPackageRequirement PackageRequirement { get; private set; }

        public List<ExecutionActionDto> Actions { get; private set; }

        /// <summary>
        /// This setter is public, unlike every other property here, so any code holding the step
        /// can replace its trigger after construction.
        /// </summary>
        public ExecutionStepStartTrigger StartTrigger { get; set; }

        public ExecutionStepCondition Condition { get; private set; }
        public PropertiesDictionary? Properties { get; private set; }
    }
}
