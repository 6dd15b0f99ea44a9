namespace Octopus.Core.StepPackages;

/// <summary>The step packages this server has installed, by step type and major version.</summary>
public interface IStepPackageRegistry
{
    bool HasStepPackage(string actionType, int majorVersion);
}
