/*
 * Finds steps in imported deployment and runbook processes whose step package is not installed.
 * FindIncompatibleStepPackages parses each action's step package version leniently and asks the
 * registry about its major version. Validate runs that over the processes each delegate yields and
 * names the owning project or runbook. It logs one error per finding, then throws a
 * ControlledFailureException so the import stops with a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared;
using Octopus.Versioning.Semver;

namespace Octopus.Core.StepPackages;

/// <summary>
/// Steps built from a step package (those that carry a step package version) can be imported only
/// where a package of that type and major version is installed.
/// </summary>
public static class StepPackageImportCompatibilityValidator
{
    /// <summary>
    /// Two actions of one type, both at "2.1.0", with no major-2 package give one entry, "Type
    /// v2.1.0"; versions "2.1.0" and "2.3.0" give two.
    /// </summary>
    public static IReadOnlyCollection<string> FindIncompatibleStepPackages(IStepPackageRegistry registry, IProcess process)
        => process.Steps.SelectMany(s => s.Actions)
            .Where(a => !string.IsNullOrEmpty(a.StepPackageVersion)
                        && !registry.HasStepPackage(a.ActionType, SemVerFactory.Parse(a.StepPackageVersion, strict: false).Major))
            .Select(a => $"{a.ActionType} v{a.StepPackageVersion}")
            .Distinct()
            .ToArray();

    public static void Validate(Func<IEnumerable<DeploymentProcess>> deploymentProcesses,
        Func<IEnumerable<RunbookProcess>> runbookProcesses,
        Func<string, Project> getProject,
        Func<string, Runbook> getRunbook,
        IStepPackageRegistry registry,
        ITaskLog taskLog)
    {
        var incompatible = new List<string>();
        foreach (var process in deploymentProcesses())
            foreach (var stepPackage in FindIncompatibleStepPackages(registry, process))
                incompatible.Add($"{stepPackage} in the deployment process of project '{getProject(process.ProjectId.Value).Name}'");

        foreach (var process in runbookProcesses())
            foreach (var stepPackage in FindIncompatibleStepPackages(registry, process))
                incompatible.Add($"{stepPackage} in the process of runbook '{getRunbook(process.RunbookId).Name}'");

        if (incompatible.Count == 0)
            return;

        // Every finding is logged before the throw, so the task log lists each incompatible step,
        // not only the first.
        foreach (var step in incompatible)
            taskLog.Error($"Step package {step} is incompatible with this Octopus Server");
        throw new ControlledFailureException("Some steps in the import are incompatible with this Octopus Server");
    }
}
