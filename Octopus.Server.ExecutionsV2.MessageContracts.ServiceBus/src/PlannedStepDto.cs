/*
 * Carries one planned step of an execution as a mutable data object: its ids and name, whether to
 * use guidance, its run condition and start trigger, its planned actions, a log context, a failed
 * flag, and flags about target roles and package acquisition. The constructor sets every property
 * from its arguments in one call, and each property also has a public setter, so values can change
 * after construction.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class PlannedStepDto
{
    /// <summary>
    /// Arguments are stored as given, with no null or range checks. The actions list is kept by
    /// reference, so later changes the caller makes to it show through Actions.
    /// </summary>
    public PlannedStepDto(string stepId,
        string slug,
        string name,
        bool useGuidance,
        ExecutionStepCondition condition,
        ExecutionStepStartTrigger startTrigger,
        bool failed,
        List<PlannedActionDto> actions,
        PlannedStepLogContextDto logContext,
        bool hasTargetRoles,
        bool ensurePackageAcquisition,
        bool canRunInParallelWithPackageAcquisition)
    {
        StepId = stepId;
        Slug = slug;
        Name = name;
        UseGuidance = useGuidance;
        Condition = condition;
        StartTrigger = startTrigger;
        Failed = failed;
        Actions = actions;
        LogContext = logContext;
        HasTargetRoles = hasTargetRoles;
        EnsurePackageAcquisition = ensurePackageAcquisition;
        CanRunInParallelWithPackageAcquisition = canRunInParallelWithPackageAcquisition;
        Actions = actions;
    }

    public string StepId { get; set; }

    public string Slug { get; set; }

    public string Name { get; set; }

    public bool UseGuidance { get; set; }

    public ExecutionStepCondition Condition { get; set; }

    public ExecutionStepStartTrigger StartTrigger { get; set; }

    public List<PlannedActionDto> Actions { get; set; }

    public bool Failed { get; set; }

    public PlannedStepLogContextDto LogContext { get; set; }

    public bool HasTargetRoles { get; set; }

    public bool EnsurePackageAcquisition { get; set; }

    public bool CanRunInParallelWithPackageAcquisition { get; set; }
}
