/*
 * Describes a request to start a script on a Kubernetes agent as an immutable message, apart from
 * one settable property. It carries the same execution identifiers and script settings as the
 * Tentacle start-script messages. On top of those it adds a container image with its feed
 * credentials, a service account name, a target platform string and a set of slugs naming where
 * the work belongs. It repeats the properties of StartScriptSideEffectBase instead of inheriting
 * them, so the two lists are kept in step only by hand.
 */
using System;
using Octopus.Data.Model;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ScriptFileSpec;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartScript;

/// <summary>
/// Groups an image reference with the feed address and login used to pull it. The password is held
/// as a SensitiveString while the username stays a plain string.
/// </summary>
public class KubernetesImageConfigurationDto
{
    public KubernetesImageConfigurationDto(
        string image,
        string feedUrl,
        string feedUsername,
        SensitiveString feedPassword)
    {
        Image = image;
        FeedUrl = feedUrl;
        FeedUsername = feedUsername;
        FeedPassword = feedPassword;
    }

    public string Image { get; }
    public string FeedUrl { get; }
    public string FeedUsername { get; }
    public SensitiveString FeedPassword { get; }
}

/// <summary>
/// Constructor parameters are positional, and several share a type: isolationMutexName, actionId,
/// serviceAccountName and targetPlatform are all strings. A caller that swaps them still compiles
/// and silently mixes the values.
/// </summary>
public class StartKubernetesScriptSideEffect : IStartScriptOnTentacleSideEffect
{
    /// <summary>
    /// Every argument is stored as given with no null or range checks. A missing image
    /// configuration or auth context therefore reaches consumers as null.
    /// </summary>
    public StartKubernetesScriptSideEffect(
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionId calamariExecutionId,
        MachineId machineId,
        CalamariExecutionPhase? calamariExecutionPhase,
        WorkerDto workerDto,
        ScriptCollection scripts,
        ScriptIsolationLevel scriptIsolationLevel,
        string isolationMutexName,
        TimeSpan? isolationMutexTimeout,
        string[] bootstrapperArguments,
        ScriptFileWithContent[] scriptFiles,
        string actionId,
        MachineId deploymentTargetOnBehalfOf,
        CorrelationId taskLogCorrelationId,
        bool isRaw,
        KubernetesImageConfigurationDto kubernetesImageConfiguration,
        string serviceAccountName,
        KubernetesAgentAuthContext authContext,
        string targetPlatform)
    {
        ScriptExecutionId = scriptExecutionId;
        ProcessExecutionId = processExecutionId;
        StepExecutionId = stepExecutionId;
        MachineExecutionId = machineExecutionId;
        ActionExecutionId = actionExecutionId;
        MachineId = machineId;
        CalamariExecutionPhase = calamariExecutionPhase;
        Scripts = scripts;
        ScriptIsolationLevel = scriptIsolationLevel;
        IsolationMutexName = isolationMutexName;
        IsolationMutexTimeout = isolationMutexTimeout;
        BootstrapperArguments = bootstrapperArguments;
        ScriptFiles = scriptFiles;
        ActionId = actionId;
        DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        CalamariExecutionId = calamariExecutionId;
        WorkerDto = workerDto;
        TaskLogCorrelationId = taskLogCorrelationId;
        IsRaw = isRaw;
        KubernetesImageConfiguration = kubernetesImageConfiguration;
        ServiceAccountName = serviceAccountName;
        AuthContext = authContext;
        TargetPlatform = targetPlatform;
    }

    public ScriptExecutionId ScriptExecutionId { get; }
    public ProcessExecutionId ProcessExecutionId { get; }
    public CalamariExecutionId CalamariExecutionId { get; }
    public string ActionId { get; }
    public MachineId DeploymentTargetOnBehalfOf { get; }
    public StepExecutionId StepExecutionId { get; }
    public MachineExecutionId MachineExecutionId { get; }
    public ActionExecutionId ActionExecutionId { get; }
    public MachineId MachineId { get; }
    public CalamariExecutionPhase? CalamariExecutionPhase { get; }
    public ScriptCollection Scripts { get; }
    public ScriptIsolationLevel ScriptIsolationLevel { get; }
    public string IsolationMutexName { get; }

    // Type is nullable to ensure backward compatibility. Rolling or blue-green upgrades may still have v1 servers that would never set this value.
    public TimeSpan? IsolationMutexTimeout { get; }

    public string[] BootstrapperArguments { get; }

    public ScriptFileWithContent[] ScriptFiles { get; }

    public WorkerDto WorkerDto { get; }
    public CorrelationId TaskLogCorrelationId { get; }
    public bool IsRaw { get; }
    public KubernetesImageConfigurationDto KubernetesImageConfiguration { get; }
    public string ServiceAccountName { get; }
    /// <summary>
    /// This is the only property with a public setter, so the auth context can be replaced after
    /// the message is built while every other value stays as constructed.
    /// </summary>
    public KubernetesAgentAuthContext AuthContext { get; set; }
    public string TargetPlatform { get; }
}

/// <summary>
/// Positional record, so two contexts with the same six slug strings compare equal and can be
/// copied with a with-expression. No slug is checked, so any of them can be null.
/// </summary>
public record KubernetesAgentAuthContext(
    string SpaceSlug,
    string ProjectSlug,
    string ProjectGroupSlug,
    string EnvironmentSlug,
    string TenantSlug,
    string StepSlug);
