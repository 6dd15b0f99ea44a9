using System.Collections.Generic;
using Octopus.Server.Extensibility.HostServices.Model;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;

/// <summary>One action of a process as the validators see it: its type, properties, packages and Git dependencies.</summary>
public class DeploymentActionValidationContext
{
    public DeploymentActionValidationContext(string actionType, IReadOnlyDictionary<string, string> properties, IReadOnlyList<PackageReference> packages, IReadOnlyList<GitDependency> gitDependencies)
    {
        ActionType = actionType;
        Properties = properties;
        Packages = packages;
        GitDependencies = gitDependencies;
    }

    public string ActionType { get; }
    public IReadOnlyDictionary<string, string> Properties { get; }
    public IReadOnlyList<PackageReference> Packages { get; }
    public IReadOnlyList<GitDependency> GitDependencies { get; }
}
