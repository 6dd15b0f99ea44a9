using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Packages;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.Core.Model.Projects;

/// <summary>An action of a step: its type, its properties (scripts, parameters, …) and the worker pool it runs on.</summary>
public class DeploymentAction
{
    public string Id { get; init; } = string.Empty;
    public required string Name { get; init; }
    public required string ActionType { get; init; }
    /// <summary>Set on actions built from a step package: the version of the package.</summary>
    public string? StepPackageVersion { get; init; }
    public PropertiesDictionary Properties { get; init; } = new();
    public WorkerPoolIdOrName? WorkerPoolIdOrName { get; set; }
    public PackageReferenceCollection Packages { get; init; } = new();
    public List<GitDependency> GitDependencies { get; init; } = new();
    public ReferenceCollection<ChannelIdOrName> Channels { get; init; } = new();
    public ReferenceCollection TenantTags { get; init; } = new();
    public ReferenceCollection<DeploymentEnvironmentId> Environments { get; init; } = new();
    public ReferenceCollection<DeploymentEnvironmentId> ExcludedEnvironments { get; init; } = new();
    public DeploymentActionContainer Container { get; init; } = new();
    public bool IsDisabled { get; init; }

    public bool IsBasedOnStepTemplate() => GetActionTemplateId() != null;

    /// <summary>The version of the step template the action was made from, if any.</summary>
    public int GetActionTemplateVersion()
        => Properties.TryGetValue(SpecialVariables.Action.Template.Version, out var version) && int.TryParse(version.Value, out var number) ? number : 0;

    public bool IsDeployReleaseAction() => ActionType == SpecialVariables.Action.DeployRelease.ActionTypeName;

    /// <summary>The step template the action is based on, if any.</summary>
    public string? GetActionTemplateId() => Properties.TryGetValue(SpecialVariables.Action.Template.Id, out var id) ? id.Value : null;

    public DeploymentActionResource ToResource() => new()
    {
        Id = Id,
        Name = Name,
        ActionType = ActionType,
        Properties = Properties.ToDictionary(p => p.Key, p => p.Value.Value ?? string.Empty)
    };
}
