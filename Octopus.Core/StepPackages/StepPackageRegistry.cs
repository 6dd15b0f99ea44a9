using System.Collections.Generic;

namespace Octopus.Core.StepPackages;

/// <summary>The step packages installed here: none are shipped with this server, so the registry starts empty.</summary>
public class StepPackageRegistry : IStepPackageRegistry
{
    readonly HashSet<(string ActionType, int MajorVersion)> installed = new();

    public void Install(string actionType, int majorVersion) => installed.Add((actionType, majorVersion));

    public bool HasStepPackage(string actionType, int majorVersion) => installed.Contains((actionType, majorVersion));
}
