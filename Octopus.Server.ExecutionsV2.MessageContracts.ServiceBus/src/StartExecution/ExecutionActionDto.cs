/*
 * Describes one action of an execution process for the service-bus message contracts. It covers
 * the action's identity and type, flags for how it runs and where it applies, its container,
 * condition, target roles, properties, packages, worker pool and Git and Helm values dependencies.
 * The constructor copies each argument into its property with one exception: a null Helm values
 * dependency list becomes an empty array. Every other reference argument, including Packages and
 * GitDependencies, is stored as given, null included. Apart from WorkerPoolVariable, no property
 * can be changed from outside the class after construction.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.ActionCustomProperties;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class ExecutionActionDto
{
    /// <summary>
    /// The eight leading strings and the fourteen booleans from isDisabled to
    /// mustDownloadPackageOnTarget each sit side by side. A positional call that swaps two of them
    /// still compiles and silently stores the wrong value, so named arguments are the way to keep
    /// callers matched to the right property.
    /// </summary>
    public ExecutionActionDto(
        string id,
        string name,
        string actionType,
        string actionNumber,
        string workerPoolVariable,
        string stepPackageVersion,
        string gitSourcePackageReferenceId,
        string processTemplateConsumingActionName,
        bool isDisabled,
        bool isRequired,
        bool isSkipped,
        bool appliesToEnvironment,
        bool appliesToChannel,
        bool appliesToTenantTags,
        bool isFromStepPackage,
        bool isProjectRepositoryGitResourceAction,
        bool isStepPackageProjectRepositoryGitResourceAction,
        bool isPackageAction,
        bool isDependencyAction,
        bool isScriptAction,
        bool isHelmValuesProjectRepositoryAction,
        bool mustDownloadPackageOnTarget,
        DeploymentActionContainer container,
        ExecutionActionCondition condition,
        ReferenceCollection targetRoles,
        PropertiesDictionary properties,
        IReadOnlyCollection<PackageReferenceDto> packages,
        WorkerPoolIdOrName workerPoolIdOrName,
        IReadOnlyCollection<GitDependencyDto> gitDependencies,
        IReadOnlyCollection<ProjectHelmValuesDependencyDto> projectHelmValuesDependencies,
        ExecutionActionCustomPropertiesDto customProperties)
    {
        Id = id;
        Name = name;
        ActionType = actionType;
        WorkerPoolVariable = workerPoolVariable;
        StepPackageVersion = stepPackageVersion;
        IsDisabled = isDisabled;
        IsRequired = isRequired;
        Container = container;
        Condition = condition;
        TargetRoles = targetRoles;
        Properties = properties;
        Packages = packages;
        WorkerPoolIdOrName = workerPoolIdOrName;
        GitDependencies = gitDependencies;
        // This is the only collection the constructor normalises. For example, a caller passing
        // null here gets a collection with a count of zero rather than a null reference. Packages
        // and GitDependencies above keep a null as null, so readers still have to check those two.
        ProjectHelmValuesDependencies = projectHelmValuesDependencies ?? Array.Empty<ProjectHelmValuesDependencyDto>();
        ActionNumber = actionNumber;
        GitSourcePackageReferenceId = gitSourcePackageReferenceId;
        ProcessTemplateConsumingActionName = processTemplateConsumingActionName;

        IsPackageAction = isPackageAction;
        MustDownloadPackageOnTarget = mustDownloadPackageOnTarget;
        IsFromStepPackage = isFromStepPackage;
        IsStepPackageProjectRepositoryGitResourceAction = isStepPackageProjectRepositoryGitResourceAction;
        IsDependencyAction = isDependencyAction;
        IsScriptAction = isScriptAction;
        IsProjectRepositoryGitResourceAction = isProjectRepositoryGitResourceAction;
        IsHelmValuesProjectRepositoryAction = isHelmValuesProjectRepositoryAction;
        IsSkipped = isSkipped;
        AppliesToEnvironment = appliesToEnvironment;
        AppliesToChannel = appliesToChannel;
        AppliesToTenantTags = appliesToTenantTags;
        CustomProperties = customProperties;
    }

    public string Id { get; private set; }
    public string Name { get; private set; }
    public string ActionType { get; private set; }
    /// <summary>
    /// This is the only property with a public setter. Code holding an instance can replace the
    /// worker pool variable after construction, while every other value stays as the constructor
    /// set it.
    /// </summary>
    public string WorkerPoolVariable { get; set; }
    public string StepPackageVersion { get; private set; }
    public bool IsDisabled { get; private set; }
    public bool IsRequired { get; private set; }
    public DeploymentActionContainer Container { get; private set; }
    public ExecutionActionCondition Condition { get; private set; }
    public ReferenceCollection TargetRoles { get; private set; }
    public PropertiesDictionary Properties { get; private set; }
    /// <summary>
    /// The reference passed in is kept as it is. IReadOnlyCollection limits what readers of this
    /// type can call, but if the caller passed a List and later changes it, the change shows
    /// through here.
    /// </summary>
    public IReadOnlyCollection<PackageReferenceDto> Packages { get; private set; }
    public WorkerPoolIdOrName WorkerPoolIdOrName { get; private set; }
    public IReadOnlyCollection<GitDependencyDto> GitDependencies { get; private set; }
    public IReadOnlyCollection<ProjectHelmValuesDependencyDto> ProjectHelmValuesDependencies { get; private set; }
    public string ActionNumber { get; private set; }
    public string GitSourcePackageReferenceId { get; private set; }
    public string ProcessTemplateConsumingActionName { get; private set; }
    public bool IsPackageAction { get; private set; }
    public bool MustDownloadPackageOnTarget { get; private set; }
    public bool IsFromStepPackage { get; private set; }
    public bool IsStepPackageProjectRepositoryGitResourceAction { get; private set; }
    public bool IsDependencyAction { get; private set; }
    public bool IsScriptAction { get; private set; }
    public bool IsProjectRepositoryGitResourceAction { get; private set; }
    public bool IsHelmValuesProjectRepositoryAction { get; private set; }
    public bool IsSkipped { get; private set; }
    public bool AppliesToEnvironment { get; private set; }
    public bool AppliesToChannel { get; private set; }
    public bool AppliesToTenantTags { get; private set; }

    /// <summary>
    /// This property is get-only, unlike its neighbours with private setters. That means it can be
    /// assigned only in the constructor, even by code inside the class.
    /// </summary>
    public ExecutionActionCustomPropertiesDto CustomProperties { get; }
}
